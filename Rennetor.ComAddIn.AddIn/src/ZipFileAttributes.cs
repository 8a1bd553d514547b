/*
 * Declares the per-entry record that ZipFile.ReadZipCompressedFile fills from each central
 * directory header and that ReadZipFileEntry uses to locate and size an entry's data. Each size
 * and offset has both a 32-bit field and a 64-bit field. When the archive stores the 32-bit value
 * as 0xFFFFFFFF, the int field holds -1 and the real value comes from the ZIP64 extra field into
 * the long field, which otherwise stays 0. Readers must check the int for -1 before choosing which
 * field to use.
 */
using System.IO;
using System.IO.Compression;

namespace Rennetor.ComAddIn.AddIn
{
    partial class ZipFile
    {
        /// <summary>
        /// Container for information about single file within a
        /// compressed file.
        /// </summary>
        public class CompressedFileEntry
        {
            private string _zipFile;
            private string _fileName;
            /// <summary>
            /// A value of -1 means the offset is in _relativeOffset64. Offsets from 2 GB up to 4 GB
            /// are stored as negative ints, and readers cast them through uint to recover the
            /// value.
            /// </summary>
            private int _relativeOffset;
            private int _compressedSize;
            private int _uncompressedSize;
            private long _relativeOffset64;
            private long _compressedSize64;
            private long _uncompressedSize64;

            /// <summary>
            /// Only the container's full path is kept, as ContainerFile, which ExtractZipFileEntry
            /// and GetZipFileEntry reopen to read the data.
            /// </summary>
            public CompressedFileEntry(FileInfo zipFile)
            {
                _zipFile = zipFile.FullName;
            }
            public string ContainerFile
            {
                get { return _zipFile; }
            }

            public string FileName
            {
                get { return _fileName; }
                set { _fileName = value; }
            }

            public int RelativeOffset
            {
                get
                {
                    return _relativeOffset;
                }
                set
                {
                    _relativeOffset = value;
                }
            }
            public int CompressedSize
            {
                get
                {
                    return _compressedSize;
                }
                set
                {
                    _compressedSize = value;
                }
            }
            public int UncompressedSize
            {
                get 
                { 
                    return _uncompressedSize;
                }
                set 
                {
                    _uncompressedSize = value;
                }
            }

            public long RelativeOffset64
            {
                get
                {
                    return _relativeOffset64;
                }
                set
                {
                    _relativeOffset64 = value;
                }
            }
            public long CompressedSize64
            {
                get
                {
                    return _compressedSize64;
                }
                set
                {
                    _compressedSize64 = value;
                }
            }

            public long UncompressedSize64
            {
                get
                {
                    return _uncompressedSize64;
                }
                set
                {
                    _uncompressedSize64 = value;
                }
            }

        }
    }
}
