/*
 * Reads an archive through the ZipFile helpers and exposes only the entries stored under one
 * save-data folder, so callers can list them and extract one or all of them to disk. The
 * constructor parses the central directory once and keeps the matching entries in m_owFiles. Every
 * later call works from that list and reopens the archive only to read entry bytes. Extraction
 * strips the folder prefix from entry names and joins the rest under the target directory after
 * checking that it stays inside. Every error is swallowed, so callers cannot tell whether a file
 * was written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Rennetor.ComAddIn.AddIn
{
    /// <summary>
    /// Derives from ZipFile to reach its internal static readers and its nested CompressedFileEntry
    /// type.
    /// </summary>
    public class MphFile : ZipFile
    {
        public MphFile(string fileName, string saveDataFolder)
        {
            m_mphFile = new FileInfo(fileName);
            m_saveDataFolderName = saveDataFolder;
            // Parsing happens here, and ReadZipCompressedFile swallows its errors, so a missing or
            // unreadable file gives an object with an empty list rather than an exception.
            ReadOwSaveData();
        }

        public string FilePath
        {
            get { return m_mphFile.FullName; }
        }

        private void ReadOwSaveData()
        {
            List<CompressedFileEntry> files = ReadZipCompressedFile(m_mphFile);
            foreach (CompressedFileEntry cfe in files)
            {
                // With folder "ow", "ow/a.txt" is kept, while the folder entry "ow/" itself and
                // "other/b.txt" are skipped.
                if (cfe.FileName.StartsWith(m_saveDataFolderName + "/") &&
                    cfe.FileName.CompareTo(m_saveDataFolderName + "/") != 0)
                {
                    m_owFiles.Add(cfe);
                }
            }
        }

        public void ExtractFile(string fileName, string extractDirectory)
        {
            // Names may be given with or without the folder prefix; for example, "a.txt" becomes
            // "ow/a.txt" before the search.
            if (!fileName.StartsWith(m_saveDataFolderName + "/"))
            {
                fileName = fileName.Insert(0, m_saveDataFolderName + "/");
            }
            bool found = false;
            // This placeholder only gives the variable a value, and it is read only after a match
            // sets found.
            CompressedFileEntry foundCFE = new CompressedFileEntry(m_mphFile);
            try
            {
                foreach (CompressedFileEntry cfe in m_owFiles)
                {
                    if (cfe.FileName.CompareTo(fileName) == 0)
                    {
                        foundCFE = cfe;
                        found = true;
                        break;
                    }
                }
                if (m_owFiles.Count > 0)
                {
                    if (found)
                    {
                        // Remembered so that a failed write removes the directory only if this
                        // call created it.
                        bool dirExisted = Directory.Exists(extractDirectory);
                        Directory.CreateDirectory(extractDirectory);
                        try
                        {
                            byte[] b;
                            using (FileStream fs = File.OpenRead(m_mphFile.FullName))
                            {
                                b = ReadZipFileEntry(fs, foundCFE);
                            }
                            using (FileStream sw = File.Create(
                                GetOwExtractPath(
                                    extractDirectory, 
                                    foundCFE.FileName.Replace(m_saveDataFolderName + "/", ""))))
                            {
                                sw.Write(b, 0, b.Length);
                            }
                        }
                        catch (Exception)
                        {
                            if (!dirExisted && Directory.Exists(extractDirectory))
                            {
                                Directory.Delete(extractDirectory, true);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike ExtractFile, a failure on any entry deletes the whole extract directory,
        /// including files that were in it before the call.
        /// </summary>
        private void ExtractAllFiles(string extractDirectory)
        {
            try
            {
                if (m_owFiles.Count > 0)
                {
                    Directory.CreateDirectory(extractDirectory);
                    try
                    {
                        foreach (CompressedFileEntry cfe in m_owFiles)
                        {
                            byte[] b;
                            using (FileStream fs = File.OpenRead(m_mphFile.FullName))
                            {
                                b = ReadZipFileEntry(fs, cfe);
                            }
                            using (FileStream sw = File.Create(
                                GetOwExtractPath(extractDirectory, cfe.FileName.Replace(m_saveDataFolderName + "/", ""))))
                            {
                                sw.Write(b, 0, b.Length);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (Directory.Exists(extractDirectory))
                        {
                            Directory.Delete(extractDirectory, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies the same containment check as ZipFile.GetExtractPath, which is private there and
        /// cannot be called from this subclass.
        /// </summary>
        private static string GetOwExtractPath(string extractDirectory, string entryName)
        {
            string basePath = Path.GetFullPath(extractDirectory);
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(
                    string.Format("Entry {0} resolves outside the extract directory.", entryName));
            }
            return target;
        }

        /// <summary>
        /// Names keep the folder prefix, such as "ow/a.txt", and a new list is built on each call.
        /// </summary>
        public List<string> GetStoredFileNames()
        {
            List<string> returnList = new List<string>();
            foreach (CompressedFileEntry cfe in m_owFiles)
            {
                returnList.Add(cfe.FileName);
            }
            return returnList;
        }

        private List<CompressedFileEntry> m_owFiles = new List<CompressedFileEntry>();
        private FileInfo m_mphFile;
        private string m_saveDataFolderName;
    }
}
