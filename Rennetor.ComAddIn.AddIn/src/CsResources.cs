/*
 * Supplies localized key/value text and icon images to the add-in, from the jar packages that
 * CsPaths locates. The zip entry lists of the three jars are read on first use and kept in static
 * fields, so every instance and static method shares them. Each instance fixes a per-product
 * extract folder under the settings folder. Its constructors clear or keep that folder and fill
 * its Icons subfolder, and the image methods read from there. Language lookups turn a locale code
 * and a resource type into an enum value, the enum into a properties file name, and that file's
 * lines into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Rennetor.ComAddIn.AddIn
{
    public class CsResources
    {
        #region ====== [ Constants ] ======

        /// <summary>
        /// Four groups of nine locales each; GetLanguageFileName maps every value to one properties
        /// file name.
        /// </summary>
        public enum LanguageResource
        {
            // Internal errors
            ErrorDeDe,
            ErrorEnUs,
            ErrorEsEs,
            ErrorFrFr,
            ErrorItIt,
            ErrorJaJp,
            ErrorKoKr,
            ErrorZhCn,
            ErrorZhTw,
            ResourceDeDe,
            ResourceEnUs,
            ResourceEsEs,
            ResourceFrFr,
            ResourceItIt,
            ResourceJaJp,
            ResourceKoKr,
            ResourceZhCn,
            ResourceZhTw,
            LibraryDeDe,
            LibraryEnUs,
            LibraryEsEs,
            LibraryFrFr,
            LibraryItIt,
            LibraryJaJp,
            LibraryKoKr,
            LibraryZhCn,
            LibraryZhTw,
            RennetorErrorDeDe,
            RennetorErrorEnUs,
            RennetorErrorEsEs,
            RennetorErrorFrFr,
            RennetorErrorItIt,
            RennetorErrorJaJp,
            RennetorErrorKoKr,
            RennetorErrorZhCn,
            RennetorErrorZhTw,
        }

        #endregion // end : #region ====== [ Constants ] ======

        #region ====== [ Fields ] ======

        /// <summary>
        /// Each list is assigned only while it is still null, so it is read once per process and
        /// later calls reuse it.
        /// </summary>
        private static List<ZipFile.CompressedFileEntry> _rennetorResourcePackageEntries = null;
        private static List<ZipFile.CompressedFileEntry> _rennetorExternalResourcePackageEntries = null;
        private static List<ZipFile.CompressedFileEntry> _rennetorUtilPackageEntries = null;

        /// <summary>
        /// Error values map to ExternalError files, Resource values to ExternalResource files,
        /// Library values to RennetorResource files and RennetorError values to RennetorError
        /// files.
        /// </summary>
        internal static string _Error_de_DE = "ExternalError_de_DE.properties";
        internal static string _Error_en_US = "ExternalError_en_US.properties";
        internal static string _Error_es_ES = "ExternalError_es_ES.properties";
        internal static string _Error_fr_FR = "ExternalError_fr_FR.properties";
        internal static string _Error_it_IT = "ExternalError_it_IT.properties";
        internal static string _Error_ja_JP = "ExternalError_ja_JP.properties";
        internal static string _Error_ko_KR = "ExternalError_ko_KR.properties";
        internal static string _Error_zh_CN = "ExternalError_zh_CN.properties";
        internal static string _Error_zh_TW = "ExternalError_zh_TW.properties";
        internal static string _Resource_de_DE = "ExternalResource_de_DE.properties";
        internal static string _Resource_en_US = "ExternalResource_en_US.properties";
        internal static string _Resource_es_ES = "ExternalResource_es_ES.properties";
        internal static string _Resource_fr_FR = "ExternalResource_fr_FR.properties";
        internal static string _Resource_it_IT = "ExternalResource_it_IT.properties";
        internal static string _Resource_ja_JP = "ExternalResource_ja_JP.properties";
        internal static string _Resource_ko_KR = "ExternalResource_ko_KR.properties";
        internal static string _Resource_zh_CN = "ExternalResource_zh_CN.properties";
        internal static string _Resource_zh_TW = "ExternalResource_zh_TW.properties";
        internal static string _Library_de_DE = "RennetorResource_de_DE.properties";
        internal static string _Library_en_US = "RennetorResource_en_US.properties";
        internal static string _Library_es_ES = "RennetorResource_es_ES.properties";
        internal static string _Library_fr_FR = "RennetorResource_fr_FR.properties";
        internal static string _Library_it_IT = "RennetorResource_it_IT.properties";
        internal static string _Library_ja_JP = "RennetorResource_ja_JP.properties";
        internal static string _Library_ko_KR = "RennetorResource_ko_KR.properties";
        internal static string _Library_zh_CN = "RennetorResource_zh_CN.properties";
        internal static string _Library_zh_TW = "RennetorResource_zh_TW.properties";
        internal static string _rennetorError_de_DE = "RennetorError_de_DE.properties";
        internal static string _rennetorError_en_US = "RennetorError_en_US.properties";
        internal static string _rennetorError_es_ES = "RennetorError_es_ES.properties";
        internal static string _rennetorError_fr_FR = "RennetorError_fr_FR.properties";
        internal static string _rennetorError_it_IT = "RennetorError_it_IT.properties";
        internal static string _rennetorError_ja_JP = "RennetorError_ja_JP.properties";
        internal static string _rennetorError_ko_KR = "RennetorError_ko_KR.properties";
        internal static string _rennetorError_zh_CN = "RennetorError_zh_CN.properties";
        internal static string _rennetorError_zh_TW = "RennetorError_zh_TW.properties";

        /// <summary>
        /// Static and built once by GetImageList, so every instance gets the list made from the
        /// Icons folder of whichever instance called it first.
        /// </summary>
        private static ImageList _imageList = null;

        /// <summary>
        /// Static and public, so it is shared by every instance. A constructor that deletes its
        /// extract folder extracts the icons into it again.
        /// </summary>
        public static bool _allIconsAreExtracted = false;

        #endregion // end : #region ====== [ Fields ] ======

        #region ====== [ Getters and setters ] ======

        /// <summary>
        /// Settings folder plus product name, fixed by the constructor.
        /// </summary>
        private readonly string _extractFolder;
        
        /// <value>The extract folder.</value>
        public string ExtractFolder
        {
            get { return _extractFolder; }
        }

        private string _productName;

        /// <value>The name of the product.</value>
        public string ProductName
        {
            get { return _productName; }
        }

        /// <summary>
        /// The default case is reached only by an integer cast outside the enum.
        /// </summary>
        private static string GetLanguageFileName(LanguageResource langRes)
        {
            switch (langRes)
            {
                case LanguageResource.ResourceEnUs:
                    return _Resource_en_US;
                case LanguageResource.ResourceDeDe:
                    return _Resource_de_DE;
                case LanguageResource.ResourceEsEs:
                    return _Resource_es_ES;
                case LanguageResource.ResourceFrFr:
                    return _Resource_fr_FR;
                case LanguageResource.ResourceJaJp:
                    return _Resource_ja_JP;
                case LanguageResource.ResourceItIt:
                    return _Resource_it_IT;
                case LanguageResource.ResourceKoKr:
                    return _Resource_ko_KR;
                case LanguageResource.ResourceZhCn:
                    return _Resource_zh_CN;
                case LanguageResource.ResourceZhTw:
                    return _Resource_zh_TW;

                case LanguageResource.ErrorDeDe:
                    return _Error_de_DE;
                case LanguageResource.ErrorEnUs:
                    return _Error_en_US;
                case LanguageResource.ErrorEsEs:
                    return _Error_es_ES;
                case LanguageResource.ErrorFrFr:
                    return _Error_fr_FR;
                case LanguageResource.ErrorItIt:
                    return _Error_it_IT;
                case LanguageResource.ErrorJaJp:
                    return _Error_ja_JP;
                case LanguageResource.ErrorKoKr:
                    return _Error_ko_KR;
                case LanguageResource.ErrorZhCn:
                    return _Error_zh_CN;
                case LanguageResource.ErrorZhTw:
                    return _Error_zh_TW;

                case LanguageResource.LibraryDeDe:
                    return _Library_de_DE;
                case LanguageResource.LibraryEnUs:
                    return _Library_en_US;
                case LanguageResource.LibraryEsEs:
                    return _Library_es_ES;
                case LanguageResource.LibraryFrFr:
                    return _Library_fr_FR;
                case LanguageResource.LibraryItIt:
                    return _Library_it_IT;
                case LanguageResource.LibraryJaJp:
                    return _Library_ja_JP;
                case LanguageResource.LibraryKoKr:
                    return _Library_ko_KR;
                case LanguageResource.LibraryZhCn:
                    return _Library_zh_CN;
                case LanguageResource.LibraryZhTw:
                    return _Library_zh_TW;

                case LanguageResource.RennetorErrorDeDe:
                    return _rennetorError_de_DE;
                case LanguageResource.RennetorErrorEnUs:
                    return _rennetorError_en_US;
                case LanguageResource.RennetorErrorEsEs:
                    return _rennetorError_es_ES;
                case LanguageResource.RennetorErrorFrFr:
                    return _rennetorError_fr_FR;
                case LanguageResource.RennetorErrorItIt:
                    return _rennetorError_it_IT;
                case LanguageResource.RennetorErrorJaJp:
                    return _rennetorError_ja_JP;
                case LanguageResource.RennetorErrorKoKr:
                    return _rennetorError_ko_KR;
                case LanguageResource.RennetorErrorZhCn:
                    return _rennetorError_zh_CN;
                case LanguageResource.RennetorErrorZhTw:
                    return _rennetorError_zh_TW;

                default:
                    throw new ArgumentOutOfRangeException("langRes");
            }
        }


        /// <summary>
        /// Gets the language resource enumeration value.
        /// </summary>
        /// <param name="languageCode">Ex: en_US, de_DE, fr_FR</param>
        /// <param name="resourceType">Ex: resource, library, error</param>
        public static LanguageResource GetLanguageResourceName(string languageCode, string resourceType)
        {
            // Codes must match exactly, so en-US or en_us throws. Any resource type other than
            // resource, library or rennetorError falls to the Error group: ("fr_FR", "error") and
            // ("fr_FR", "xyz") both give ErrorFrFr. resourceType must not be null, since Equals is
            // called on it.
            switch (languageCode)
            {
                //switch case : de_DE
                case "de_DE":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceDeDe;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryDeDe;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorDeDe;
                    else
                        return LanguageResource.ErrorDeDe;

                    //switch case : en_US
                case "en_US":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceEnUs;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryEnUs;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorEnUs;
                    else
                        return LanguageResource.ErrorEnUs;

                    //switch case : es_ES
                case "es_ES":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceEsEs;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryEsEs;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorEsEs;
                    else
                        return LanguageResource.ErrorEsEs;

                    //switch case : fr_FR
                case "fr_FR":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceFrFr;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryFrFr;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorFrFr;
                    else
                        return LanguageResource.ErrorFrFr;
               
                    //switch case : it_IT
                case "it_IT":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceItIt;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryItIt;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorItIt;
                    else
                        return LanguageResource.ErrorItIt;

                    //switch case : ja_JP
                case "ja_JP":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceJaJp;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryJaJp;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorJaJp;
                    else
                        return LanguageResource.ErrorJaJp;

                    //switch case : ko_KR
                case "ko_KR":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceKoKr;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryKoKr;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorKoKr;
                    else
                        return LanguageResource.ErrorKoKr;

                    //switch case : zh_CN
                case "zh_CN":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceZhCn;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryZhCn;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorZhCn;
                    else
                        return LanguageResource.ErrorZhCn;

                    //switch case : zh_TW
                case "zh_TW":
                    if (resourceType.Equals("resource"))
                        return LanguageResource.ResourceZhTw;
                    else if (resourceType.Equals("library"))
                        return LanguageResource.LibraryZhTw;
                    else if (resourceType.Equals("rennetorError"))
                        return LanguageResource.RennetorErrorZhTw;
                    else
                        return LanguageResource.ErrorZhTw;

                default:
                    throw new ArgumentOutOfRangeException("languageCode");
            }
        }
        #endregion // end : #region ====== [ Getters and setters ] ======

        

        /// <summary>
        /// <para>Initializes a new instance of the class.</para>
        /// </summary>
        /// <remarks>
        /// <para>Initializes a new instance of the <see cref="CsResources"/> class.</para>
        /// </remarks>
        public CsResources(string productName)
        {
            // Both constructors derive the same folder for the same product name, so instances for
            // one product share its files.
            _extractFolder = Path.Combine(CsPaths.CsSettingsFolder, productName);
            _productName = productName;
            //delete folder if present
            if (Directory.Exists(_extractFolder))
            {
                // The delete is recursive, so every earlier extract for this product is removed,
                // the Icons subfolder included.
                Directory.Delete(_extractFolder, true);
            }
            // Icons are extracted by every instance, since its folder was just cleared. The flag
            // is set afterwards even if extraction found nothing.
            ExtractAllIconResources();
            _allIconsAreExtracted = true;
        }


        /// <summary>
        /// Like <see cref="CsResources(string)"/>, but with useCache the extract folder is kept while
        /// the resource packages are unchanged since it was written (see CacheNeedsToBeRecreated).
        /// Icons are extracted by resourceUnpacker when one is given.
        /// </summary>
        public CsResources(string productName, bool useCache, ResourceUnpacker resourceUnpacker)
        {
            // The stamp written at the end records what the extract was made from. It is compared
            // on the next construction to decide whether the folder can be kept.
            _extractFolder = Path.Combine(CsPaths.CsSettingsFolder, productName);
            _productName = productName;
            string stampFile = Path.Combine(_extractFolder, "resources.stamp");
            string stamp = Addin.VersionName;
            string resourcePackage = CsPaths.GetCsPath(CsPaths.CsPath.RennetorResourcePackageFile);
            if (File.Exists(resourcePackage))
            {
                // For example, a version name of V and a jar written at tick 637000000000000000
                // give V;637000000000000000. Replacing the jar changes the stamp. A missing jar
                // leaves only the version name.
                stamp += ";" + File.GetLastWriteTimeUtc(resourcePackage).Ticks;
            }
            // The file is read only when it exists, because || short-circuits. With useCache false
            // the folder is always rebuilt.
            CacheNeedsToBeRecreated = !useCache || !File.Exists(stampFile) || File.ReadAllText(stampFile) != stamp;
            if (CacheNeedsToBeRecreated && Directory.Exists(_extractFolder))
            {
                // Deleting the folder also removes the old stamp. If extraction below throws, no
                // new stamp exists, and the next construction rebuilds again.
                Directory.Delete(_extractFolder, true);
            }
            // Icons are rewritten when the static flag is unset or the folder was just cleared.
            // With a matching stamp and the flag set, the existing folder is reused.
            if (!_allIconsAreExtracted || CacheNeedsToBeRecreated)
            {
                if (resourceUnpacker != null)
                {
                    // Only the Icons subfolder path is handed to the unpacker; it does its own
                    // extraction.
                    resourceUnpacker.ExtractIconResources(new DirectoryInfo(Path.Combine(ExtractFolder, "Icons")));
                }
                else
                {
                    ExtractAllIconResources();
                }
            }
            _allIconsAreExtracted = true;
            // Needed because the folder may have been deleted above with no extraction recreating
            // it, and WriteAllText does not create folders.
            Directory.CreateDirectory(_extractFolder);
            // Written last, so a stamp exists only after the steps above finished.
            File.WriteAllText(stampFile, stamp);
        }

        /// <summary>
        /// True when the extracted resources were (re)written by this instance, so caches built
        /// from them are stale.
        /// </summary>
        public bool CacheNeedsToBeRecreated { get; private set; } = true;

        #region ====== [ Language resources] ======
        /// <summary>
        /// Looks the file up first in the external resource jar and falls back to the resource jar
        /// only when no non-empty entry was found. A new dictionary is built on every call; the
        /// initial capacity is a sizing hint, not a limit.
        /// </summary>
        public static Dictionary<string, string> GetLanguageResource(LanguageResource languageResource)
        {
            string languageFileName = GetLanguageFileName(languageResource);
            byte[] fileEntry = null;
            string[] resourceLines = null;
            Dictionary<string, string> tagValues = new Dictionary<string, string>(250);


            //check in rennetor external resource package
            if (_rennetorExternalResourcePackageEntries == null)
            {
                // Loaded lazily and kept in the static list shared with later calls.
                _rennetorExternalResourcePackageEntries = ZipFile.ReadZipCompressedFile(
                    new FileInfo(CsPaths.GetCsPath(CsPaths.CsPath.RennetorExternalResourcePackageFile)));
            }

            foreach (ZipFile.CompressedFileEntry fileEntryInfo in _rennetorExternalResourcePackageEntries)
            {
                if (fileEntryInfo.FileName.CompareTo("com/rennetor/externalresources/resources/" + languageFileName) == 0)
                {
                    // Entries with both sizes zero, such as folder entries, are skipped, so an
                    // empty file in the external jar still falls through to the resource jar.
                    if (fileEntryInfo.UncompressedSize != 0L || fileEntryInfo.UncompressedSize64 != 0L)
                    {
                        fileEntry = ZipFile.GetZipFileEntry(fileEntryInfo);
                        break;
                    }
                }
            }

            if (fileEntry == null)
            {
                //not present in sepcify package. so check in global package
                if (_rennetorResourcePackageEntries == null)
                {
                    // The same static list is also filled by ExtractIconResources, whichever runs
                    // first.
                    _rennetorResourcePackageEntries = ZipFile.ReadZipCompressedFile(
                        new FileInfo(CsPaths.GetCsPath(CsPaths.CsPath.RennetorResourcePackageFile)));
                }

                foreach (ZipFile.CompressedFileEntry fileEntryInfo in _rennetorResourcePackageEntries)
                {
                    if (fileEntryInfo.FileName.CompareTo("com/rennetor/resources/" + languageFileName) == 0)
                    {
                        if (fileEntryInfo.UncompressedSize != 0L || fileEntryInfo.UncompressedSize64 != 0L)
                        {
                            fileEntry = ZipFile.GetZipFileEntry(fileEntryInfo);
                            break;
                        }
                    }
                }
            }
            // If neither jar has a non-empty entry, fileEntry is still null here and decoding
            // throws. The bytes are decoded as UTF-8.
            // Only CRLF separates lines. Empty lines are dropped, so line[0] below always exists.
            resourceLines = Encoding.UTF8.GetString(fileEntry).Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);


            // Each line is split on every '=', so only lines with exactly one are kept. For
            // example, "title = Hello" stores title -> Hello, while "a=b=c" is dropped. A '#'
            // counts as a comment mark only in the first column.
            string[] keyValuePair = null;
            foreach (string line in resourceLines)
            {
                //ignore commented strings
                if (!(line[0].Equals('#')))
                {
                    keyValuePair = line.Split('=');
                    if (keyValuePair.Length == 2)
                    {
                        // Only spaces are trimmed, and only beside the '='. A later duplicate key
                        // overwrites the earlier value.
                        tagValues[keyValuePair[0].TrimEnd(' ')] = keyValuePair[1].TrimStart(' ');
                    }
                }
            }
            return tagValues;
        }

        #endregion // end : #region ====== [ Language resources] ======

        #region ====== [ Images resources] ======

        /// <summary>
        /// Returns the FileInfo for splash.bmp in the extract folder whether or not an entry was
        /// extracted, so callers must check Exists.
        /// </summary>
        public FileInfo ExtractSplashImageResource()
        {
            if (_rennetorUtilPackageEntries == null)
            {
                _rennetorUtilPackageEntries = ZipFile.ReadZipCompressedFile(
                    new FileInfo(CsPaths.GetCsPath(CsPaths.CsPath.RennetorUtilPackageFile)));
            }
            foreach (ZipFile.CompressedFileEntry file in _rennetorUtilPackageEntries)
            {
                // Matches every entry name that begins with splash.bmp, not only an exact match.
                if (file.FileName.StartsWith("splash.bmp"))
                {
                    if (file.UncompressedSize != 0L || file.UncompressedSize64 != 0L)
                    {
                        ZipFile.ExtractZipFileEntry(file, ExtractFolder);
                    }
                }
            }

            return new FileInfo(Path.Combine(ExtractFolder, "splash.bmp"));
        }

        /// <summary>
        /// iconNames must not be null here, since this path calls Contains and Count on it.
        /// </summary>
        public static void ExtractIconResources(List<string> iconNames, DirectoryInfo extractDirectory)
        {
            ExtractIconResources(extractDirectory, iconNames, false);
        }

        private string ExtractAllIconResources()
        {
            // The flag is static, so once any instance has set it, this returns the Icons path
            // without checking or writing files.
            if (_allIconsAreExtracted)
            {
                return new DirectoryInfo(Path.Combine(ExtractFolder, "Icons")).FullName;
            }
            return ExtractIconResources(new DirectoryInfo(Path.Combine(ExtractFolder, "Icons")), null, true);
        }

        /// <summary>
        /// Scans the icons/ layout first, and the bin/icons/ layout only while iconFound is still
        /// false. In selective mode, the prefix is stripped before matching. For example,
        /// ["save.png", "open.png"] extracts icons/save.png and icons/open.png, then stops once the
        /// count reaches 2. Duplicate names in the list keep the count from reaching its limit, so
        /// the whole list is scanned.
        /// </summary>
        internal static string ExtractIconResources(DirectoryInfo extractDirectory, List<string> iconNames,
            bool extractAll)
        {
            if (_rennetorResourcePackageEntries == null)
            {
                _rennetorResourcePackageEntries = ZipFile.ReadZipCompressedFile(
                    new FileInfo(CsPaths.GetCsPath(CsPaths.CsPath.RennetorResourcePackageFile)));
            }

            bool iconFound = false;
            int extractedIconCount = 0;
            foreach (ZipFile.CompressedFileEntry file in _rennetorResourcePackageEntries)
            {
                //1.0.0. icons were in "icons" folder. 2.0.0 icons are in bin/icons folder
                if (file.FileName.StartsWith("icons/"))
                {
                    if (file.UncompressedSize != 0L || file.UncompressedSize64 != 0L)
                    {
                        if (extractAll)
                        {
                            ZipFile.ExtractZipFileEntry(file, extractDirectory.FullName);
                        }
                        else
                        {
                            if (iconNames.Contains(file.FileName.Replace("icons/", "")))
                            {
                                ZipFile.ExtractZipFileEntry(file, extractDirectory.FullName);
                                extractedIconCount++;
                                if (extractedIconCount >= iconNames.Count)
                                {
                                    break;
                                }
                            }
                        }
                        // Set for any non-empty entry under the prefix, matched or not, so one
                        // icon in the first layout is enough to skip the second pass.
                        iconFound = true;
                    
                    }
                }
            }
            //version 2.0.0
            if (iconFound == false)
            {
                foreach (ZipFile.CompressedFileEntry file in _rennetorResourcePackageEntries)
                {
                    //version 2.0.0 icons are in bin/icons folder
                    if (file.FileName.StartsWith("bin/icons/"))
                    {
                        if (file.UncompressedSize != 0L || file.UncompressedSize64 != 0L)
                        {
                            if (extractAll)
                            {
                                ZipFile.ExtractZipFileEntry(file, extractDirectory.FullName);
                            }
                            else
                            {
                                if (iconNames.Contains(file.FileName.Replace("bin/icons/", "")))
                                {
                                    ZipFile.ExtractZipFileEntry(file, extractDirectory.FullName);
                                    extractedIconCount++;
                                    // The count continues from the first pass, so matches from
                                    // both passes add up toward iconNames.Count.
                                    if (extractedIconCount >= iconNames.Count)
                                    {
                                        break;
                                    }
                                }
                            }
                            iconFound = true;

                        }
                    }
                }

            }

            if (extractAll)
            {
                // Set whenever all were requested, even when neither layout held an icon.
                _allIconsAreExtracted = true;
            }

            return extractDirectory.FullName;
        }


        /// <summary>
        /// Triggers full extraction when the static flag is unset. Returns null, not a FileInfo,
        /// when the named file is not in the Icons folder.
        /// </summary>
        public FileInfo GetResourceImage(string iconName)
        {
            if (!_allIconsAreExtracted)
            {
                ExtractAllIconResources();
            }
            FileInfo image = new FileInfo(Path.Combine(ExtractFolder, "Icons\\" + iconName));
            if (image.Exists)
            {
                return image;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Only top-level .png files in Icons are loaded. Each image is keyed by its file name,
        /// such as save.png, which the second WriteImageListToBitmap overload relies on.
        /// </summary>
        public ImageList GetImageList()
        {
            if (!_allIconsAreExtracted)
            {
                ExtractAllIconResources();
            }
            if (_imageList == null)
            {
                _imageList = new ImageList();
                DirectoryInfo iconFolder = new DirectoryInfo(Path.Combine(ExtractFolder, "Icons"));
                foreach (FileInfo file in iconFolder.GetFiles("*.png"))
                {
                    // Each png is copied into memory so the file is not kept locked.
                    using (Image fileImage = Image.FromFile(file.FullName))
                    {
                        _imageList.Images.Add(file.Name, new Bitmap(fileImage));
                    }
                }

            }
            return _imageList;
        }

        /// <value>The image list.</value>
        internal static ImageList ImageList
        {
            get { return _imageList; }
        }

        public FileInfo WriteImageListToBitmap(Size imageSize, FileInfo outputFile, bool preserveOriginalImageSize)
        {
            ImageList imageList = GetImageList();
            try
            {
                // The strip is one cell per image, side by side. With no images the width is 0;
                // the Bitmap constructor then throws, and the catch below shows the message.
                Bitmap destinationImage = new Bitmap(imageSize.Width*imageList.Images.Count, imageSize.Height,
                                                        System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                Graphics graphicImage = Graphics.FromImage(destinationImage);

                int currentImageCount = 0;

                foreach (Image imageFile in imageList.Images)
                {
                    if (preserveOriginalImageSize)
                    {
                        // The division is done on integers before the conversion to double, so
                        // Floor changes nothing. A 16x16 image in a 32x32 cell at index 2 is drawn
                        // at x = 64 + 8 = 72, y = 8. A larger image gets a negative offset and
                        // reaches past its cell.
                        double horizontalOffeset = (imageSize.Width - imageFile.Width)/2;
                        int horizontalOffesetInt = (int) Math.Floor(horizontalOffeset);
                        double verticalOffset = (imageSize.Height - imageFile.Height)/2;
                        int verticalOffsetInt = (int) Math.Floor(verticalOffset);

                        graphicImage.DrawImage(imageFile,
                                               new Rectangle(imageSize.Width*currentImageCount + horizontalOffesetInt,
                                                             verticalOffsetInt,
                                                             imageFile.Width, imageFile.Height));
                    }
                    else
                    {
                        // Without preserveOriginalImageSize, each image is scaled to fill its
                        // whole cell.
                        graphicImage.DrawImage(imageFile,
                                               new Rectangle(imageSize.Width*currentImageCount, 0, imageSize.Width,
                                                             imageSize.Height));
                    }
                    currentImageCount++;
                }
                destinationImage.Save(outputFile.FullName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user instead of thrown, and outputFile is returned
                // either way, so it may not exist afterwards.
                MessageBox.Show(ex.Message + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
            return outputFile;
        }

        /// <summary>
        /// Writes only the named images (file names such as "save.png") as a bitmap strip, in list
        /// order, and returns each name with its cell index. Names without an image are left out.
        /// </summary>
        public Dictionary<string, int> WriteImageListToBitmap(Size imageSize, FileInfo outputFile, bool preserveOriginalImageSize, List<string> imageNames)
        {
            ImageList imageList = GetImageList();
            // Cell indices follow list order, with missing and repeated names skipped. For
            // example, [open.png, missing.png, save.png, open.png] gives open.png 0 and save.png
            // 1, for a strip two cells wide.
            var indices = new Dictionary<string, int>();
            foreach (string name in imageNames)
            {
                if (!indices.ContainsKey(name) && imageList.Images.ContainsKey(name))
                {
                    indices.Add(name, indices.Count);
                }
            }
            // Math.Max keeps the width at least 1, so a list with no matching names still saves a
            // one-pixel-wide bitmap instead of throwing. Unlike the other overload, errors here
            // propagate to the caller.
            using (Bitmap destinationImage = new Bitmap(Math.Max(1, imageSize.Width * indices.Count), imageSize.Height,
                                                        System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics graphicImage = Graphics.FromImage(destinationImage))
                {
                    foreach (var entry in indices)
                    {
                        Image image = imageList.Images[entry.Key];
                        if (preserveOriginalImageSize)
                        {
                            // Centred the same way as in the other overload: (cell - image) / 2 on
                            // each axis, added to the cell's left edge.
                            graphicImage.DrawImage(image, new Rectangle(imageSize.Width * entry.Value + (imageSize.Width - image.Width) / 2,
                                                                        (imageSize.Height - image.Height) / 2, image.Width, image.Height));
                        }
                        else
                        {
                            graphicImage.DrawImage(image, new Rectangle(imageSize.Width * entry.Value, 0, imageSize.Width, imageSize.Height));
                        }
                    }
                }
                destinationImage.Save(outputFile.FullName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return indices;
        }

        #endregion // end : #region ====== [ Images resources] ======
    } // end of class CsResources
} // end : namespace Rennetor.ComAddIn.AddIn
