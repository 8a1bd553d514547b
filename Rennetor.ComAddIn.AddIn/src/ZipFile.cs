/*
 * Parses ZIP archives by hand with a FileStream. ReadZipCompressedFile scans backward from the end
 * for the end-of-central-directory record, follows the ZIP64 locator and record when the 32-bit
 * directory offset is 0xFFFFFFFF, and then walks the central directory headers to build one
 * CompressedFileEntry per distinct name. ReadZipFileEntry takes such an entry, checks the local
 * file header at its offset and returns the stored or inflated bytes. ExtractZipFileEntry and
 * GetZipFileEntry open the container themselves and build on ReadZipFileEntry, writing a file or
 * returning a byte array. Multi-byte fields are read little-endian, either through a BitArray
 * copied into an int or through BitConverter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Class containing all static methods to read zip files.
    /// </summary>
    public partial class ZipFile
    {
        /// <summary>
        /// Record signatures from the ZIP format, expressed as the int that a little-endian read of
        /// the four signature bytes produces.
        /// </summary>
        private const int End_Of_Central_Directory              = 0x06054b50;
        private const int Zip64_End_Of_Central_Directory_Locator = 0x07064b50;
        private const int Zip64_End_Of_Central_Directory_Record  = 0x06064b50;
        private const int Central_Directory_Header              = 0x02014b50;
        private const int File_Header                           = 0x04034b50;

        /// <summary>
        /// Reads the central directory for metadata about compressed files.
        /// </summary>
        /// <param name="compressedFile">File in compressed (zip) format</param>
        /// <returns>List of entries in compressed file</returns>
        internal static List<CompressedFileEntry> ReadZipCompressedFile(FileInfo compressedFile)
        {
            List<CompressedFileEntry> returnList = new List<CompressedFileEntry>();
            try
            {
                List<string> fileNames = new List<string>();
                using (FileStream sr = System.IO.File.OpenRead(compressedFile.FullName))
                {
                    bool foundDsdHeader = false;
                    bool zip64File      = false;
                    bool has64BOffset   = false;

                    // The end-of-central-directory record lies at the end of the file, before an
                    // optional comment. The search therefore starts at the last four bytes and
                    // steps back one byte at a time; offset 0 itself is never tested.
                    long position = (sr.Length - 4);
                    for (; position > 0; position--)
                    {
                        sr.Position = position;
                        byte[] dsdHeader = new byte[4];
                        int lret = sr.Read(dsdHeader, 0, dsdHeader.Length);
                        if (lret != 4)
                        {
                            break;
                        }
                        // A BitArray built from bytes puts bit 0 of byte 0 first, so copying it
                        // into an int gives the little-endian value of the four bytes.
                        BitArray bitHeader  = new BitArray(dsdHeader);
                        int[] intHeader     = new int[1];
                        bitHeader.CopyTo(intHeader, 0);
                        if (intHeader[0] == End_Of_Central_Directory)
                        {
                            foundDsdHeader = true;
                            // Skips the disk number, the directory start disk and the two entry
                            // counts (2 bytes each), then the 4-byte directory size, leaving the
                            // stream on the 4-byte directory offset.
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 4;
                            byte[] dsdOffset = new byte[4];
                            sr.Read(dsdOffset, 0, 4);
                            int[] int32 = new int[1];
                            bitHeader = new BitArray(dsdOffset);
                            bitHeader.CopyTo(int32, 0);
                            // The value 0xFFFFFFFF reads as -1 and means the real offset is in the
                            // ZIP64 record. The stream returns to this record's start, and the
                            // backward search resumes from there.
                            if (int32[0] == -1)
                            {
                                has64BOffset = true;
                                sr.Position = position;
                                break;
                            }
                            byte[] commentLength = new byte[2];
                            sr.Read(commentLength, 0, 2);
                            int[] intCommentLength = new int[1];
                            bitHeader = new BitArray(commentLength);
                            bitHeader.CopyTo(intCommentLength, 0);
                            byte[] commentString = new byte[intCommentLength[0]];
                            sr.Read(commentString, 0, intCommentLength[0]);
                            Encoding.ASCII.GetString(commentString);
                            // Casting through uint keeps offsets from 2 GB up to 4 GB positive;
                            // for example, an int of -2147483648 becomes 2147483648.
                            sr.Position = (long)(uint)int32[0];
                            break;
                        }
                    }
                    // The ZIP64 locator occupies the 20 bytes just before the end record, so
                    // scanning backward from the end record's position reaches it first.
                    if (has64BOffset)
                    {
                        //search for zip 64 data
                        for (; position > 0; position--)
                        {
                            sr.Position = position;
                            byte[] dsdHeader = new byte[4];
                            int intRead = sr.Read(dsdHeader, 0, dsdHeader.Length);
                            if (intRead != 4)
                            {
                                break;
                            }
                            BitArray bitHeader  = new BitArray(dsdHeader);
                            int[] int32         = new int[1];
                            bitHeader.CopyTo(int32, 0);
                            if (int32[0] == Zip64_End_Of_Central_Directory_Locator)
                            {
                                // Skips the 4-byte disk number, reads the 8-byte offset of the
                                // ZIP64 end record and jumps to it.
                                sr.Position = sr.Position + 4;
                                byte[] zip64Offset = new byte[8];
                                sr.Read(zip64Offset, 0, 8);
                                long[] long64 = new long[1];
                                long64[0] = BitConverter.ToInt64(zip64Offset, 0);
                                sr.Position = sr.Position + 4;
                                sr.Position = long64[0];
                                dsdHeader = new byte[4];
                                intRead = sr.Read(dsdHeader, 0, dsdHeader.Length);
                                if (intRead != 4)
                                {
                                    break;
                                }
                                bitHeader = new BitArray(dsdHeader);
                                int32 = new int[1];
                                bitHeader.CopyTo(int32, 0);
                                // The bytes at that offset must carry the ZIP64 end-record
                                // signature. Otherwise zip64File stays false and the header search
                                // below starts from offset 0.
                                if (int32[0] == Zip64_End_Of_Central_Directory_Record)
                                {
                                    zip64File = true;
                                    // Skips the record size (8), the two versions (2 each), the
                                    // two disk numbers (4 each), the two entry counts (8 each) and
                                    // the directory size (8), 44 bytes in all, to reach the 8-byte
                                    // directory offset.
                                    sr.Position = sr.Position + 8;
                                    sr.Position = sr.Position + 2;
                                    sr.Position = sr.Position + 2;
                                    sr.Position = sr.Position + 4;
                                    sr.Position = sr.Position + 4;
                                    sr.Position = sr.Position + 8;
                                    sr.Position = sr.Position + 8;
                                    sr.Position = sr.Position + 8;
                                    zip64Offset = new byte[8];
                                    sr.Read(zip64Offset, 0, 8);
                                    long64 = new long[1];
                                    long64[0] = BitConverter.ToInt64(zip64Offset, 0);
                                    // The stream now points at the first central directory header.
                                    sr.Position = long64[0];
                                }
                                else
                                {
                                    zip64File = false;
                                    break;
                                }
                                break;
                            }
                        }
                    }
                    // Without an end record, or when the 32-bit offset pointed to ZIP64 data that
                    // was not confirmed, the header search starts at the beginning of the file.
                    if (!foundDsdHeader)
                    {
                        sr.Position = 0;
                    }
                    if (has64BOffset && !zip64File)
                    {
                        sr.Position = 0;
                    }
                    bool foundCdh = false;
                    // Reads four bytes at a time from the current position until a central
                    // directory header signature appears; when the directory offset was found, the
                    // first read matches. The loop stops within four bytes of the end of the file.
                    while (sr.Position + 4 < sr.Length && !foundCdh)
                    {
                        byte[] cdh = new byte[4];
                        int i = sr.Read(cdh, 0, cdh.Length);
                        if (i != 4)
                        {
                            break;
                        }
                        BitArray cdhb   = new BitArray(cdh);
                        int[] cdhint    = new int[1];
                        cdhb.CopyTo(cdhint, 0);
                        if (cdhint[0] == Central_Directory_Header)
                        {
                            foundCdh = true;
                            break;
                        }

                    }

                    // If no header was found, the list stays empty.
                    if (foundCdh)
                    {
                        bool atCentralDirectoryEnd = false;

                        // Each pass parses one header, starting just after its signature.
                        while (!atCentralDirectoryEnd)
                        {
                            // Skips the version made by, version needed, flags, method, time and
                            // date (2 bytes each) and the 4-byte CRC, reaching the 4-byte
                            // compressed size.
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 2;
                            sr.Position = sr.Position + 4;
                            byte[] compressedSize = new byte[4];
                            sr.Read(compressedSize, 0, 4);
                            BitArray   tempBits = new BitArray(compressedSize);
                            int[]   intBits     = new int[1];
                            tempBits.CopyTo(intBits, 0);
                            byte[] uncompressedSize = new byte[4];
                            sr.Read(uncompressedSize, 0, 4);
                            int[] intBitsUncomp = new int[1];
                            tempBits = new BitArray(uncompressedSize);
                            tempBits.CopyTo(intBitsUncomp, 0);
                            byte[] filenameLength = new byte[2];
                            sr.Read(filenameLength, 0, 2);
                            int[] filenameInts = new int[1];
                            tempBits = new BitArray(filenameLength);
                            tempBits.CopyTo(filenameInts, 0);
                            byte[] extraFieldLength = new byte[2];
                            sr.Read(extraFieldLength, 0, 2);
                            int[] extraFieldInts = new int[1];
                            tempBits = new BitArray(extraFieldLength);
                            tempBits.CopyTo(extraFieldInts, 0);
                            byte[] fileCommentLength = new byte[2];
                            sr.Read(fileCommentLength, 0, 2);
                            int[] fileCommentInts = new int[1];
                            tempBits = new BitArray(fileCommentLength);
                            tempBits.CopyTo(fileCommentInts, 0);
                            sr.Position = sr.Position + 2; //disk number start
                            sr.Position = sr.Position + 2; //internal file attributes
                            sr.Position = sr.Position + 4; //external file attributes
                            // The 4-byte offset of the entry's local header, counted from the
                            // start of the archive.
                            byte[] relativeOffset = new byte[4];
                            sr.Read(relativeOffset, 0, 4);
                            int[] relativeOffsetInts = new int[1];
                            tempBits = new BitArray(relativeOffset);
                            tempBits.CopyTo(relativeOffsetInts, 0);
                            
                            // The name, extra field and comment follow the fixed 46-byte header in
                            // that order. Names are decoded as ASCII, so any byte above 127
                            // becomes '?'.
                            byte[] fname = new byte[filenameInts[0]];
                            sr.Read(fname, 0, filenameInts[0]);
                            string fileName = Encoding.ASCII.GetString(fname);

                            // These stay null unless the ZIP64 extra field supplies them, and the
                            // entry's 64-bit properties are set only when they have a value.
                            long?   compressedSize64    = null;
                            long?   uncompressedSize64  = null;
                            long?   relativeOffset64    = null;
                            // Any 32-bit field equal to -1 has its real value in the ZIP64 extra
                            // field.
                            if (intBits[0] == -1 ||
                                intBitsUncomp[0] == -1 ||
                                relativeOffsetInts[0] == -1)
                            {
                                long originalFpLocation = sr.Position;
                                byte[] Sig = new byte[2];
                                sr.Read(Sig, 0, Sig.Length);
                                short sig = BitConverter.ToInt16(Sig, 0);
                                // Only the first extra-field record is examined, and it counts
                                // only if its header ID is 1, the ZIP64 extended information ID.
                                // Its 8-byte values appear only for the fields that were -1, in
                                // the order uncompressed size, compressed size, offset. That is
                                // why each read below depends on its own -1 test.
                                if (sig == 1)
                                {
                                    byte[] longFile = new byte[2];
                                    sr.Read(longFile, 0, longFile.Length);
                                    short longValue = BitConverter.ToInt16(longFile, 0);
                                    // longValue is the record's data size, and at least 8 bytes
                                    // must be present before the first value is read.
                                    if (longValue >= 8 && intBitsUncomp[0] == -1) //then this is our uncompressed size
                                    {
                                        byte[] sizeBytes = new byte[8];
                                        sr.Read(sizeBytes, 0, 8);
                                        uncompressedSize64 = BitConverter.ToInt64(sizeBytes, 0);
                                    }

                                    if (intBits[0] == -1) //then the compressed size isn't long enough
                                    {
                                        byte[] sizeBytes = new byte[8];
                                        sr.Read(sizeBytes, 0, sizeBytes.Length);
                                        compressedSize64 = BitConverter.ToInt64(sizeBytes, 0);
                                    }
                                    if (relativeOffsetInts[0] == -1) //then the relative offset isn't long enough
                                    {
                                        byte[] offsetBytes = new byte[8];
                                        sr.Read(offsetBytes, 0, offsetBytes.Length);
                                        relativeOffset64 = BitConverter.ToInt64(offsetBytes, 0);
                                    }
                                }
                                // Whatever was read, the stream lands just after the whole extra
                                // field, measured from where it began.
                                sr.Position = originalFpLocation + extraFieldInts[0];
                            }
                            else
                            {
                                sr.Position = sr.Position + extraFieldInts[0];
                            }
                            // The per-entry comment is skipped unread.
                            sr.Position = sr.Position + fileCommentInts[0];
                            // A name already seen is skipped, so for duplicate names only the
                            // first header's entry is returned.
                            if (!fileNames.Contains(fileName))
                            {
                                fileNames.Add(fileName);
                                CompressedFileEntry cfe = new CompressedFileEntry(compressedFile);
                                cfe.FileName = fileName;
                                // The 32-bit values are stored even when they are -1, so readers
                                // can tell when to use the 64-bit counterpart.
                                cfe.RelativeOffset = relativeOffsetInts[0];
                                if (relativeOffset64.HasValue)
                                {
                                    cfe.RelativeOffset64 = relativeOffset64.Value;
                                }
                                cfe.CompressedSize = intBits[0];
                                if (compressedSize64.HasValue)
                                {
                                    cfe.CompressedSize64 = compressedSize64.Value;
                                }
                                cfe.UncompressedSize = intBitsUncomp[0];
                                if (uncompressedSize64.HasValue)
                                {
                                    cfe.UncompressedSize64 = uncompressedSize64.Value;
                                }
                                returnList.Add(cfe);
                            }
                            // The next four bytes decide whether another header follows. A short
                            // read at the end of the file, or any other signature, ends the walk.
                            byte[] tempBytes = new byte[4];
                            int read = sr.Read(tempBytes, 0, tempBytes.Length);
                            if (read != 4)
                            {
                                break;
                            }
                            BitArray tempBits1 = new BitArray(tempBytes);
                            int[] tempInt = new int[1];
                            tempBits1.CopyTo(tempInt, 0);
                            if (tempInt[0] != Central_Directory_Header)
                            {
                                atCentralDirectoryEnd = true;
                            }
                            if (tempInt[0] == End_Of_Central_Directory)
                            {
                                foundDsdHeader = true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception, such as one from a missing file, is swallowed, and the entries parsed
            // before it are still returned, possibly none.
            return returnList;
        }

        /// <summary>
        /// Reads all the bytes for a specified file in a zip archive
        /// </summary>
        /// <param name="infile">FileStream of file in binary format</param>
        /// <param name="fileEntry">CompressedFileEntry for the zipped up file</param>
        /// <returns>Byte array of the file contents</returns>
        /// <remarks>You must already have the file entry for the contained file.  Use 
        /// ReadZipCompressedFile method to get this.</remarks>
        internal static byte[] ReadZipFileEntry(Stream infile, CompressedFileEntry fileEntry)
        {
            byte[] compressedBytes;
            byte[] uncompressedBytes;
            // The output buffer is sized from the central directory's uncompressed size, using the
            // 64-bit value when the 32-bit one is -1.
            if (fileEntry.UncompressedSize != -1)
            {
                uncompressedBytes = new byte[fileEntry.UncompressedSize];
            }
            else
            {
                uncompressedBytes = new byte[fileEntry.UncompressedSize64];
            }
            try
            {
                // Uses the same uint cast as for the directory offset, so 32-bit offsets above 2
                // GB stay positive.
                if (fileEntry.RelativeOffset != -1)
                {
                    infile.Position = (long)(uint)fileEntry.RelativeOffset;
                }
                else
                {
                    infile.Position = fileEntry.RelativeOffset64;
                }
                

                byte[] firstFourBytes = new byte[4];
                infile.Read(firstFourBytes, 0, firstFourBytes.Length);
                BitArray tempBits = new BitArray(firstFourBytes);
                int[] tempInt = new int[1];
                tempBits.CopyTo(tempInt, 0);
                // A wrong offset or a damaged archive shows up here as a missing local header
                // signature.
                if (tempInt[0] != File_Header)
                {
                    
                    throw new Exception(
                        string.Format("File header not found for file {0}.", fileEntry.FileName));
                }
                // After its signature, the local header holds the version, flags and method (2
                // bytes each), then time, date and CRC (8 bytes, skipped), the two sizes (4 bytes
                // each) and the name and extra lengths (2 bytes each). The version and flags are
                // read past.
                byte[] version = new byte[2];
                infile.Read(version, 0, 2);
                byte[] genPurpose = new byte[2];
                infile.Read(genPurpose, 0, 2);
                BitArray tempArray = new BitArray(genPurpose);

                byte[] compMethod = new byte[2];
                infile.Read(compMethod, 0, 2);
                tempArray = new BitArray(compMethod);
                int[] intCompMethod = new int[1];
                tempArray.CopyTo(intCompMethod, 0);
                infile.Position = infile.Position + 8;

                byte[] compressedSize = new byte[4];
                infile.Read(compressedSize, 0, 4);

                tempArray = new BitArray(compressedSize);
                int[] intCompressedSize = new int[1];
                tempArray.CopyTo(intCompressedSize, 0);

                byte[] fileSize = new byte[4];
                infile.Read(fileSize, 0, 4);

                byte[] fileNameLength = new byte[2];
                infile.Read(fileNameLength, 0, 2);
                int[] fileNameLengthInt = new int[1];
                tempArray = new BitArray(fileNameLength);
                tempArray.CopyTo(fileNameLengthInt, 0);
                byte[] extraFieldLength = new byte[2];
                infile.Read(extraFieldLength, 0, 2);
                int[] extraFieldLengthInt = new int[1];
                tempArray = new BitArray(extraFieldLength);
                tempArray.CopyTo(extraFieldLengthInt, 0);

                byte[] fname = new byte[fileNameLengthInt[0]];
                infile.Read(fname, 0, fileNameLengthInt[0]);
                string fileName = Encoding.ASCII.GetString(fname);
                // The local extra field can differ in length from the central one, so its own
                // length is used to find where the data starts.
                infile.Position = infile.Position + extraFieldLengthInt[0];
                // The data length comes from the central directory entry rather than from the
                // local header.
                if (fileEntry.CompressedSize != -1)
                {
                    compressedBytes = new byte[fileEntry.CompressedSize];
                }
                else
                {
                    compressedBytes = new byte[fileEntry.CompressedSize64];
                }
                infile.Read(compressedBytes, 0, compressedBytes.Length);
                // Method 0: the entry is stored as it is.
                if (intCompMethod[0] == 0)
                {
                    return compressedBytes;
                }

                //now we have a compressed byte array, use DeflateStream to decompress.
                using (MemoryStream compMemoryStream = new MemoryStream(compressedBytes))
                {
                    using (DeflateStream decompStream = new DeflateStream(compMemoryStream, CompressionMode.Decompress))
                    {
                        int read = 0;
                        int count;
                        // DeflateStream may return fewer bytes than requested, so reads repeat
                        // until the buffer is full or the stream ends. For example, a 1000-byte
                        // entry read as 600 and then 400 fills the buffer, while a stream that
                        // ends at 900 throws below.
                        while (read < uncompressedBytes.Length &&
                               (count = decompStream.Read(uncompressedBytes, read, uncompressedBytes.Length - read)) > 0)
                        {
                            read += count;
                        }
                        if (read != uncompressedBytes.Length)
                        {
                            throw new Exception("Data wasn't decompressed correctly.");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The catch only rethrows, so every failure reaches the caller.
                throw;
            }
            return uncompressedBytes;
        }

        /// <summary>
        /// Extracts a zipped up file.
        /// </summary>
        /// <param name="fileEntry">CompessedFileEntry class containing file to extract</param>
        /// <param name="extractDirectory">Directory to extract to</param>
        static internal bool ExtractZipFileEntry(CompressedFileEntry fileEntry, string extractDirectory)
        {
            // The directory is created before reading, so it remains even if the extraction then
            // fails.
            if (!Directory.Exists(extractDirectory))
            {
                Directory.CreateDirectory(extractDirectory);
            }
            try
            {
                byte[] b;
                // The container is reopened by the path stored in the entry, so that file must
                // still exist where ReadZipCompressedFile found it.
                using (FileStream fs = System.IO.File.OpenRead(fileEntry.ContainerFile))
                {
                    b = ReadZipFileEntry(fs, fileEntry);
                    fs.Close();
                }
                string fileName;
                // Only the part after the last '/' is used, so "docs/a/b.txt" is written as b.txt
                // directly in extractDirectory. A later extraction of an entry with the same final
                // name overwrites that file.
                if (fileEntry.FileName.Contains("/"))
                {
                    fileName = GetExtractPath(
                        extractDirectory,
                        fileEntry.FileName.Substring(
                            (fileEntry.FileName.LastIndexOf("/") + 1)));
                }
                else
                {
                    fileName = GetExtractPath(extractDirectory, fileEntry.FileName);
                }
                using (FileStream sw = System.IO.File.Create(fileName))
                {
                    sw.Write(b, 0, b.Length);
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // Any failure, including an entry that resolves outside the directory, yields
                // false instead of an exception.
                return false;
            }
            return true;
        }

        private static string GetExtractPath(string extractDirectory, string entryName)
        {
            string basePath = Path.GetFullPath(extractDirectory);
            // The prefix ends in a separator so that, with the base C:\out, a target of
            // C:\outside\x.txt is rejected rather than matching on its first characters.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // GetFullPath collapses ".." segments, so an entry named "..\x.txt" resolves to the
            // parent of the base and fails the case-insensitive check.
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(
                    string.Format("Entry {0} resolves outside the extract directory.", entryName));
            }
            return target;
        }

        /// <summary>
        /// Reads all the bytes for a specified file in a zip archive, and returns
        /// them in a byte array
        /// </summary>
        /// <param name="fileEntry">CompressedFileEntry for the zipped up file you want
        /// to extract</param>
        /// <returns>Byte array of the file contents</returns>
        /// <remarks>You must already have the file entry for the contained file.  Use 
        /// ReadZipCompressedFile method to get this.</remarks>
        static internal byte[] GetZipFileEntry(CompressedFileEntry fileEntry)
        {
            byte[] bytesOut;
            try
            {
                using (FileStream infile = System.IO.File.OpenRead(fileEntry.ContainerFile))
                {
                    bytesOut = ReadZipFileEntry(infile, fileEntry);
                }
            }
            catch (Exception)
            {
                // Any failure gives null, so callers must check the result before using the array.
                bytesOut = null;
            }
            return bytesOut;
        }
    }
}
