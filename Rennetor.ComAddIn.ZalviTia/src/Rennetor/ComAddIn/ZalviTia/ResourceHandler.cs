#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Rennetor.ComAddIn.AddIn;
using Rennetor.LiveLink.SOLIDWORKS.Shared;

#endregion

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    ///     Resource handler is the class used for all work involving images and other resources.
    /// </summary>
    public class ResourceHandler : IResourceHandler
    {
        /// <summary>
        ///     The reference to C# resources.
        /// </summary>
        internal CsResources csResources;

        /// <summary>
        ///     The variable to store the image list image file.
        /// </summary>
        private static FileInfo _imageListFile;

        /// <summary>
        ///     The variable to store the splash image file.
        /// </summary>
        private static FileInfo _splashImageFile;

        /// <summary>
        ///     The embedded image location
        /// </summary>
        private const string embeddedImageLocation = "zalvitia.Images.";
      /// <summary>
      ///     The image list dictionary
      /// </summary>
      private Dictionary<string, int> imageListDictionary;
        /// <summary>
        ///     Gets the extract directory.
        /// </summary>
        /// <value>
        ///     The extract directory.
        /// </value>
        public string ExtractDirectory
        {
            // The trailing backslash keeps the result usable as a directory prefix when a file
            // name is appended by concatenation.
            get { return Path.Combine(ResourceFolder, "RENNETOR_Model_stored_files\\"); }
        }

        /// <summary>
        ///     Gets the rennetor model document extract directory.
        /// </summary>
        /// <value>
        ///     The rennetor model document extract directory.
        /// </value>
        public string RennetorModelDocExtractDirectory
        {
            get { return Path.Combine(ResourceFolder, "owswdata\\"); }
        }

        /// <summary>
        /// Gets or sets the reference of any test model using the 'isTest' command.
        /// Required for 'Export Edges' command.
        /// </summary>
        /// <value>
        /// The test model save path.
        /// </value>
        public string TestModelSavePath { get; set; }


        /// <summary>
        ///     Initializes a new instance of the <see cref="ResourceHandler" /> class.
        /// </summary>
        public ResourceHandler(ResourceUnpacker resourceUnpacker)
        {
            // Every instance builds csResources; the static flag means only the first load in the
            // process deletes the cache and extracts images.
            csResources = new CsResources(Addin.ProductName, true, resourceUnpacker);
            if (!IsLoaded)
            {
                // A stale cache is removed before extraction so that LoadEmbeddedResources
                // rewrites every image instead of keeping files from an older build.
                if (csResources.CacheNeedsToBeRecreated && Directory.Exists(folderForWriting))
                {
                    Directory.Delete(folderForWriting, true);
                }
                // This must run before the splash image and image list are taken from the extract
                // folder, and it sets IsLoaded, so it has to stay inside this branch.
                LoadEmbeddedResources();
            }
            if (_splashImageFile == null)
            {
                _splashImageFile = csResources.ExtractSplashImageResource();
                // Only the path is recorded here; the file is written later, when
                // GetImageListLocation is called with an image list.
                _imageListFile = new FileInfo(Path.Combine(csResources.ExtractFolder, "imageList.bmp"));
            }
        }

        /// <summary>
        /// Folder for writing.
        /// </summary>
        private static string folderForWriting =
            Path.Combine(Path.Combine(CsPaths.CsSettingsFolder, Addin.ProductName), @"Cache\");

        /// <summary>
        /// Flag to mark if the resources have been loaded previously.
        /// </summary>
        internal static bool IsLoaded = false;

        /// <summary>Gets the supported major versions.</summary>
        /// <returns>The supported major versions.</returns>
        public static List<string> GetSupportedMajorVersions()
        {
            var list = new List<string>();

            // Both version readers parse the same embedded XML. A missing resource, a missing root
            // element or an entry without the child element yields an empty list or skips that
            // entry, but malformed XML throws to the caller.
            using (Stream stream = Assembly.GetExecutingAssembly()
                                           .GetManifestResourceStream("zalvitia.XmlDocuments.XMLVersionSupportInfo.xml"))
            {
                if (stream != null)
                {
                    // Reading the XML.
                    var xmlDocument = new XmlDocument();
                    // With no resolver, external entities and DTDs in the document are never
                    // fetched while loading.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(stream);

                    XmlNode gSupportedVersions = xmlDocument.SelectSingleNode("supportedversions");
                    if (gSupportedVersions != null)
                        foreach (XmlNode aVersion in gSupportedVersions.ChildNodes)
                        {
                            // The major revisions come out in document order and line up with the
                            // names from GetSupportedVersionsNames only when every entry has both
                            // child elements.
                            XmlNode major = aVersion.SelectSingleNode("majorrevision");
                            if (major != null)
                                list.Add(major.InnerText);
                        }
                }
            }
            return list;
        }


      /// <summary>Gets the supported versions names.</summary>
      /// <returns>The supported versions names.</returns>
        public static List<string> GetSupportedVersionsNames()
        {
            var list = new List<string>();

            using (Stream stream = Assembly.GetExecutingAssembly()
                                           .GetManifestResourceStream("zalvitia.XmlDocuments.XMLVersionSupportInfo.xml"))
            {
                if (stream != null)
                {
                    // Reading the XML.
                    var xmlDocument = new XmlDocument();
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(stream);

                    XmlNode gSupportedVersions = xmlDocument.SelectSingleNode("supportedversions");
                    if (gSupportedVersions != null)
                        foreach (XmlNode aVersion in gSupportedVersions.ChildNodes)
                        {
                            // Entries without a name element are skipped, so the list can be
                            // shorter than GetSupportedMajorVersions.
                            XmlNode name = aVersion.SelectSingleNode("name");
                            if (name != null)
                                list.Add(name.InnerText);
                        }
                }
            }
            return list;

        }


      /// <summary>
      /// Gets the path of the specified image.
      /// </summary>
      /// <param name="imageName">Name of the image.</param>
      /// <returns>FileInfo : Path of the specified image.</returns>
        public FileInfo GetImagePath(string imageName)
        {
            return csResources.GetResourceImage(imageName);
        }

        /// <summary>
        ///     Load embedded image files into the cache folder.
        /// </summary>
        // ReSharper disable once CyclomaticComplexity
        public static void LoadEmbeddedResources()
        {
            // If resources were already loaded, no need to load them again.
            if (IsLoaded)
            {
                return;
            }

            // The flag is set before the work starts, so a failure part way through is never
            // retried in this process.
            IsLoaded = true;

            try
            {
                IEnumerable<string> resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

              // Will load any image files embedded inside the assembly and put them inside the cache folder.
              foreach (string name in resourceNames.Where(name => name.Contains(embeddedImageLocation)))
              {
                  // Both prefixes are removed wherever they occur, and the dots are regex
                  // wildcards. For example, "zalvitia.Images.MenuIcons.save.png" becomes
                  // "save.png".
                  string filename = Regex.Replace(name, "zalvitia.Images.|MenuIcons." , string.Empty);

                  // Each existing file is deleted first, so the existence check below is always
                  // false when the folder is present, and every image is rewritten on each load.
                  if (Directory.Exists(folderForWriting))
                  {
                      // This is plain concatenation and relies on folderForWriting ending with a
                      // backslash.
                      File.Delete(folderForWriting + filename);
                  }
                  else
                  {
                      Directory.CreateDirectory(folderForWriting);
                  }
                  if (!File.Exists(Path.Combine(folderForWriting, filename)))
                  {
                      using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                      {
                          if (stream != null)
                          {
                              // Decoding and re-saving through GDI+ stores the image in the format
                              // given by the file extension, not as the original embedded bytes.
                              Image image = Image.FromStream(stream);
                              image.Save(Path.Combine(folderForWriting, filename));
                              stream.Close();
                              stream.Dispose();
                              image.Dispose();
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
        /// Gets a reference to the embedded part template.
        /// </summary>
        /// <returns>Absolute path of the template.</returns>
        public string GetEmbeddedPartTemplate()
        {
            string filename = Path.Combine(folderForWriting, "LLPartTemplate.PRTDOT");

            // An existing template is reused as is, even if the embedded one has changed, until
            // the cache folder is deleted.
            if (File.Exists(filename))
            {
                return filename;
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("zalvitia.PartTemplate.LLPartTemplate.PRTDOT"))
            {
                if (stream != null)
                {
                    if (!Directory.Exists(folderForWriting))
                    {
                        Directory.CreateDirectory(folderForWriting);
                    }
                    using(FileStream fs = File.Create(filename))
                    {
                        // The template is copied with a single Read call, which assumes that the
                        // manifest stream returns all of its bytes at once. Files larger than
                        // int.MaxValue would overflow in Convert.ToInt32.
                        int streamLength = Convert.ToInt32(stream.Length);
                        var bdata = new Byte[streamLength];
                        stream.Read(bdata, 0, streamLength);
                        fs.Write(bdata, 0, streamLength);
                        fs.Close();
                        fs.Dispose();
                    }
                    
                    stream.Close();
                    stream.Dispose();
                }
            }

            // The path is returned even when the resource is missing and no file exists there, so
            // callers must check for the file.
            return filename;
        }

        /// <summary>
        ///     Gets the icon from image.
        /// </summary>
        /// <param name="SourceFile">The source file.</param>
        /// <returns></returns>
        public Icon GetIconFromImage(string SourceFile)
        {
            try
            {
                // A file that cannot be loaded or is not a bitmap yields null rather than an
                // exception.
                return Icon.FromHandle(((Bitmap)Image.FromFile(SourceFile)).GetHicon());
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        ///     Gets the bitmap file from the PNG.
        /// </summary>
        /// <param name="sourcePngFile">The path to the source PNG file</param>
        /// <param name="destinationFolder">The folder to where to save the bitmap file</param>
        /// <param name="bitmapWidth">The requested bitmap width</param>
        /// <param name="bitmapHeight">The requested bitmap height</param>
        /// <param name="pixelFormat">Pixel Format.</param>
        /// <returns>The absolute path to the requested bitmap</returns>
        private static string GetBitmapFileFromPNG(string sourcePngFile, string destinationFolder,
                                                   int bitmapWidth, int bitmapHeight, PixelFormat pixelFormat)
        {
            var sourceFile = new FileInfo(sourcePngFile);
            // The replacement is case-sensitive, so only a lowercase ".png" name gets the size
            // suffix. For example, "run.png" at 16x16 becomes "run_16x16.bmp".
            string destinationFileName = sourceFile.Name.Replace(".png",
                                                                 string.Format("_{0}x{1}.bmp", bitmapWidth, bitmapHeight));
            string destinationFile = Path.Combine(destinationFolder, destinationFileName);

            // An existing converted file is returned as is, so changing the drawing code has no
            // effect until the cache is cleared.
            if (new FileInfo(destinationFile).Exists)
            {
                return destinationFile;
            }

            try
            {
                var brush = new SolidBrush(Color.FromArgb(192, 192, 192));

                    using (var bitmap = new Bitmap(bitmapWidth, bitmapHeight, pixelFormat))
                    {
                        Graphics graphics = Graphics.FromImage(bitmap);

                        Image image = Image.FromFile(sourcePngFile);

                        // Integer division happens before the Floor call, so for odd differences
                        // the offset rounds toward zero. For example, a 16-pixel image in a
                        // 24-pixel bitmap gives 4, and a 20-pixel image in a 16-pixel bitmap gives
                        // -2, which crops it evenly on both sides.
                        int x = (int)Math.Floor((double)((bitmapWidth - image.Width) / 2));
                        int y = (int)Math.Floor((double)((bitmapHeight - image.Height) / 2));

                      // Fill the background with light-greyish color, only required when pixels format is 24 bits per pixel
                        graphics.FillRectangle(brush, 0, 0, bitmapWidth, bitmapHeight);

                        // Write the image on the bitmap at its center
                        graphics.DrawImage(image,
                                           new Rectangle(x, y, image.Width, image.Height));

                        bitmap.Save(destinationFile, ImageFormat.Bmp);

                        bitmap.Dispose();
                        graphics.Dispose();
                        image.Dispose();
                    }
            }
            catch (Exception)
            {
            }

            // The path is returned even if conversion failed, and in that case no file may exist
            // at it.
            return destinationFile;
        }

        /// <summary>
        ///     Gets the bitmap file from the PNG.
        /// </summary>
        /// <param name="sourcePngFilePath">The file path of the PNG file which needs to be converted to bitmap.</param>
        /// <param name="destinationFolder">The folder where the bitmap file should be written.</param>
        /// <param name="bitmapWidth">The requested bitmap width</param>
        /// <param name="bitmapHeight">The requested bitmap height</param>
        /// <param name="imageFormat">The image format(bmp, gif).</param>
        /// <returns>
        ///     FileInfo of the converted bitmap file in the destination folder.
        /// </returns>
        private static string GetBitmapFileFromPNG(string sourcePngFilePath, string destinationFolder,
                                                   int bitmapWidth, int bitmapHeight, ImageFormat imageFormat)
        {
            var sourceFile = new FileInfo(sourcePngFilePath);
            // The extension is taken from the lowercased ImageFormat name, for example ".bmp" or
            // ".gif"; any format without such a name gives a different suffix.
            string extension = "." + imageFormat.ToString().ToLower();
            string destinationFileName = sourceFile.Name.Replace(".png",
                                                                 string.Format("_{0}x{1}{2}", bitmapWidth, bitmapHeight, extension));
            string destinationFile = Path.Combine(destinationFolder, destinationFileName);

            if (new FileInfo(destinationFile).Exists)
            {
                return destinationFile;
            }

            try
            {
                // The premultiplied ARGB format keeps the PNG transparency, so no background fill
                // is drawn.
                using (var bitmap = new Bitmap(bitmapWidth, bitmapHeight, PixelFormat.Format32bppPArgb))
                {
                    Graphics graphics = Graphics.FromImage(bitmap);

                    Image image = Image.FromFile(sourcePngFilePath);

                    // The centering rounds the same way as in the 24bpp overload. For example, a
                    // 16x16 icon in a 16x18 bitmap is placed at (0, 1).
                    int x = (int)Math.Floor((double)((bitmapWidth - image.Width) / 2));
                    int y = (int)Math.Floor((double)((bitmapHeight - image.Height) / 2));

                    // Write the image on the bitmap at its center
                    graphics.DrawImage(image,
                                       new Rectangle(x, y, image.Width, image.Height));

                    bitmap.Save(destinationFile, imageFormat);

                    bitmap.Dispose();
                    graphics.Dispose();
                    image.Dispose();
                }
            }
            catch (Exception)
            {
            }

            return destinationFile;
        }

        /// <summary>
        ///     Gets the menu formatted icon.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public string GetMenuFormattedIcon(string iconName)
        {
            return GetBitmapFileFromPNG(csResources.GetResourceImage(iconName).FullName,
                                        folderForWriting, 16, 16,
                                        PixelFormat.Format24bppRgb);
        }

        /// <summary>
        ///     Gets the menu formatted large icon.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public string GetMenuFormattedLargeIcon(string iconName)
        {
            // The large menu icon is 24x24, while the small one is 16x16; both use the grey
            // background of the 24bpp overload.
            return GetBitmapFileFromPNG(csResources.GetResourceImage(iconName).FullName,
                                        folderForWriting, 24, 24,
                                        PixelFormat.Format24bppRgb);
        }

        /// <summary>
        ///     Gets the toolbar formatted icon.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public string GetToolbarFormattedIcon(string iconName)
        {
            // The toolbar and tab icons are 16x18 and keep their transparency.
            return GetBitmapFileFromPNG(csResources.GetResourceImage(iconName).FullName,
                                        folderForWriting, 16, 18,
                                        ImageFormat.Bmp);
        }

        /// <summary>
        ///     Gets the tab formatted icon.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <returns></returns>
        public string GetTabFormattedIcon(string iconName)
        {
            // The tab icon is saved as GIF when the value returned by
            // GetLatestSupportedFileVersion is 4400 or below, and as BMP above it. GIF has only
            // one-bit transparency.
            ImageFormat tabIconImageFormat = SwAddin.SwApp.GetLatestSupportedFileVersion() <= 4400
                                                 ? ImageFormat.Gif
                : ImageFormat.Bmp;

            return GetBitmapFileFromPNG(csResources.GetResourceImage(iconName).FullName,
                                        folderForWriting, 16, 18,
                                        tabIconImageFormat);
        }

        /// <summary>
        /// Gets image list location.
        /// </summary>
        /// <param name="images">Optional param, which if provided allows specifying the list of images to create a new image list image location</param>
        /// <returns>String : Image list location</returns>
        public string GetImageListLocation(List<string> images = null)
        {
            // This means a new cache image list needs to be created
            if(images != null)
            {
                var imageListFile = new FileInfo(Path.Combine(folderForWriting, "imageList.bmp"));

                // The bitmap and its key file are regenerated only when the cache is marked stale
                // or the bitmap is missing, so a changed images list alone does not rebuild it.
                if (csResources.CacheNeedsToBeRecreated || !imageListFile.Exists)
                {
                    imageListDictionary = csResources.WriteImageListToBitmap(new Size(16, 16), imageListFile, false, images);
                    var imageListKeyList = new List<string>();
                    foreach (var kvp in imageListDictionary) imageListKeyList.Add(kvp.Key);
                    // One key is written per line in dictionary enumeration order, and
                    // GetImageListIndex later uses each line number as the index. This relies on
                    // the enumeration order matching the bitmap positions.
                    File.WriteAllLines(Path.Combine(folderForWriting, "imageList.txt"), imageListKeyList);
                }

                // Return the full name of the newly created image list
                return imageListFile.FullName;
            }

            // Return the full name of the embedded image list
            return _imageListFile.FullName;
        }

      /// <summary>
      /// Image Listのインデックスを取得する
      /// </summary>
      /// <param name="IconName">アイコン名</param>
      /// <returns>インデックス</returns>
      public int GetImageListIndex(string IconName)
      {
        try
        {
          var filePath = Path.Combine(folderForWriting, "imageList.txt");
          // The indices are rebuilt from the text file only when no dictionary is held in memory,
          // for example in a fresh instance after the bitmap was written earlier.
          if (imageListDictionary == null && File.Exists(filePath))
          {
            var values = File.ReadAllLines(filePath);
            imageListDictionary = new Dictionary<string, int>();
            for (int i = 0; i < values.Length; i++)
            {
              // A duplicate line makes Add throw, and the whole lookup then returns -1.
              imageListDictionary.Add(values[i], i);
            }
          }
          // An unknown icon name, a missing key file or a null dictionary all return -1.
          return imageListDictionary[IconName];
        }
        catch (Exception)
        {
          return -1;
        }
      }

      /// <summary>
      /// Reads the add-in version and queries the supported version.
      /// </summary>
      public static void CheckVersionMatch()
        {
            var version = "-1";

            try
            {
                // Load file from embedded resources, the first time this is called.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("zalvitia.ImageMap.version.txt"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            // Only the first line of the resource is read.
                            version = reader.ReadLine();
                        }
                    }
                }
                // The version that was read and the version that is returned are not compared or
                // used; only exceptions are swallowed.
                string rennetorSupported = CsCommands.GetRennetorVersion.Invoke();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        ///     Converts the supplied string value to culture info.
        ///     Default value for unsupported cultures is "en-US".
        /// </summary>
        /// <param name="swLanguageString">
        /// Solidworks supplied language string. Refer to the Classes>SWConsts page of the API documentation available in SW. 
        /// Search for swUserMessageLanguage_e. 
        ///  Supported strings: english, spanish, russian, french, japanese, chinese,
        ///  italian, german, portugese-brazilian, korean, czech,
        ///  turkish, polish, chinese-simplified.
        ///</param>
        /// <returns>
        ///  The culture info of the language.
        ///</returns>
        public static System.Globalization.CultureInfo TranslateLanguageStrings(string swLanguageString)
        {
            System.Globalization.CultureInfo currentCultureInfo;
            try
            {
                // The match is exact and case-sensitive, so any other casing falls through to the
                // en-US default.
                switch (swLanguageString)
                {
                    case "chinese":
                        // "chinese" maps to Traditional Chinese (Taiwan), and "chinese-simplified"
                        // maps to mainland China.
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("zh-TW");
                        break;
                    case "chinese-simplified":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("zh-CN");
                        break;
                    case "czech":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("cs-CZ");
                        break;
                    case "english":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                        break;
                    case "french":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
                        break;
                    case "german":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
                        break;
                    case "italian":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("it-IT");
                        break;
                    case "japanese":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ja-JP");
                        break;
                    case "korean":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ko-KR");
                        break;
                    case "polish":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("pl-PL");
                        break;
                    // The key is spelled "portugese", so it must match that spelling exactly to
                    // map to pt-BR.
                    case "portugese-brazilian":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
                        break;
                    case "russian":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
                        break;
                    case "spanish":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("es-ES");
                        break;
                    case "turkish":
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");
                        break;
                    default:
                        // Default to English, in case of an unknown language code.
                        currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                        break;
                }
            }
            catch (Exception exception)
            {
                // This only catches failures from GetCultureInfo, for example when a culture is
                // not available on the machine.
                System.Diagnostics.Trace.WriteLine(exception);
                currentCultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            }

                return currentCultureInfo;
            }

        /// <summary>
        /// Gets the name of the rennetor model document file.
        /// </summary>
        /// <value>
        /// The name of the rennetor model document file.
        /// </value>
        public string RennetorModelDocFileName
        {
            get
            {
                return "RENNETOR Model";
            }
        }

        /// <summary>
        /// Gets the rennetor model document location.
        /// </summary>
        /// <value>
        /// The rennetor model document location.
        /// </value>
        public string RennetorModelDocLocation
        {
            get
            {
                return ResourceFolder;
            }
        }

        /// <summary>
        /// Gets the splash image path.
        /// </summary>
        /// <value>
        /// The splash image path.
        /// </value>
        public static string SplashImagePath { get { return _splashImageFile.FullName; } }
        /// <summary>
        /// Gets the resource folder.
        /// </summary>
        /// <value>
        /// The resource folder.
        /// </value>
        public static string ResourceFolder { get { return folderForWriting; } }
    }
}
