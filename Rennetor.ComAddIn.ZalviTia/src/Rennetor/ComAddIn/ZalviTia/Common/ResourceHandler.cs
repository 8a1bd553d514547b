using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Rennetor.ComAddIn.AddIn;

using System.Windows.Forms;
using System.Reflection;
using Rennetor.ComAddIn.ZalviTia;

namespace Rennetor.ComAddIn.ZalviTia.Common
{
    /// <summary>
    /// Holds its state in static fields, so the temp folder, splash path and icon index map are
    /// shared by every caller for the life of the process.
    /// </summary>
    public static class ResourceHandler
    {
        //The embeddedImageLocation is the location where images are located in the embedded resources.
        //The directory structure is - the addin which is assumed to be called zalvitia has all resources
        //embedded within a folder called Images and the Image folder has a sub folder called MenuIcons
        //The file list (imagelist.txt) wherein we have mentioned the names of the embedded images is 
        //expected to be placed under a folder named ImageMap.
        //Under the Images folder all the library images (or any image that you want to use within the plugin)
        //for the plug-in should be placed and under MenuIcons all the 16x16 menu icon should be placed.
        private const string embeddedImageLocation = "zalvitia.Images.";

        //The splash screen image path. It is located within the Images folder 
        private static string splashImagePath = "";

        //This is the folder path for writing the resources to.
        private static string folderForWriting = "";

        //Whether resources have been loaded or not
        private static bool isLoaded = false;

        //This dictionary is used to perform quick association between the icon name and its image index
        //in the image list
        private static Dictionary<string, int> imgListIndexes;


        /// <summary>
        /// Runs once before the first member is touched, so the extraction happens even if no
        /// caller ever calls LoadEmbeddedResources itself.
        /// </summary>
        static ResourceHandler()
        {
            if (!isLoaded)
            {
                //Load embedded resources to temporary location and then get the image list
                //location.
                LoadEmbeddedResources();
            }
        }

        /// <summary>
        /// This function is used to load all embedded resources to a temporary location. First
        /// it reads the embedded resource names and extracts the required files (if it has 
        /// embeddedImageLocation)
        /// </summary>
        public static void LoadEmbeddedResources()
        {
            // The flag is set before the work is done, so an exception partway through is
            // swallowed and the load is never tried again in this process.
            if (isLoaded)
                return;
            isLoaded = true;
            try
            {
                //Get the temporary folder for the user
                folderForWriting = Path.GetTempPath();

                // GetCallingAssembly is the assembly of whoever called this method, so the
                // resources must be embedded in the assembly that calls in, not just in this one.
                string[] embeddedRes = Assembly.GetCallingAssembly().GetManifestResourceNames();

                string curIconName;
                foreach (string curResource in embeddedRes)
                {
                    //Locate the file name by removing the image location. We should find all the image files
                    //within zalvitia.Images and zalvitia.Images.MenuIcons if we are using embeddedImageLocation.

                    //Extract all files into the temp folder
                    if (curResource.Contains(embeddedImageLocation))
                    {
                        Image bmp;
                        // The pattern dots are regex wildcards and match any character.
                        // "zalvitia.Images.MenuIcons.open.png" becomes "open.png", so an icon in
                        // MenuIcons and one in Images with the same name end up as the same temp
                        // file.
                        curIconName = Regex.Replace(curResource, "zalvitia.Images.|MenuIcons.", string.Empty);

                        if (Directory.Exists(folderForWriting))
                        {
                            // Deletes any older copy first, so the File.Exists test below then
                            // passes and the image is always written fresh from the resource.
                            File.Delete(folderForWriting + curIconName);
                        }
                        else
                        {
                            Directory.CreateDirectory(folderForWriting);
                        }
                        if (!File.Exists(folderForWriting + curIconName))
                        {
                            using (Stream iconStream = Assembly.GetCallingAssembly().GetManifestResourceStream(curResource))
                            {
                                if (iconStream != null)
                                {
                                    // Every matching resource is decoded as an image, so any
                                    // non-image file under Images makes this throw and skips all
                                    // later resources and the image map.
                                    bmp = Image.FromStream(iconStream);
                                    // Save with no format argument picks the encoder from the file
                                    // extension.
                                    bmp.Save(folderForWriting + curIconName);
                                    iconStream.Close();
                                    iconStream.Dispose();
                                    bmp.Dispose();
                                }
                            }
                        }
                    }
                }
                // This is built from the folder alone and does not check that a splash.bmp
                // resource was extracted.
                splashImagePath = folderForWriting + "splash.bmp";
                DebugMsgOutputer.writeToFile("splashImagePath is :" + splashImagePath, LogLevel.DEBUG);
                

                //Read the image map 
                using (Stream iconStream = Assembly.GetCallingAssembly().GetManifestResourceStream("zalvitia.ImageMap.imagelist.txt"))
                {
                    if (iconStream != null)
                    {
                        using (StreamReader reader = new StreamReader(iconStream))
                        {
                            File.WriteAllText(folderForWriting + "imagelist.txt", reader.ReadToEnd());
                            reader.Close();
                            iconStream.Dispose();
                        }
                    }
                    //Store the image index for the icons in hash tables for use
                    ReadImageMap(folderForWriting + "imagelist.txt");
                }
            }
            //Error cases are just avoided - if we could read the resource location - everything else
            //will just fail.
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// This function is used to get the path to LLPartTemplate.PRTDOT
        /// </summary>
        /// <returns></returns>
        public static string GetEmbeddedPartTemplate()
        {
            string partTemplatePath = "";
            using (Stream iconStream = Assembly.GetCallingAssembly().GetManifestResourceStream("zalvitia.PartTemplate.LLPartTemplate.PRTDOT"))
            {
                if (iconStream != null)
                {
                    using (FileStream fileStream = File.Create(folderForWriting + "LLPartTemplate.PRTDOT"))
                    {
                        // Reads the whole resource in one call. Convert.ToInt32 throws if the
                        // length is over int.MaxValue.
                        int fileLen = Convert.ToInt32(iconStream.Length);
                        byte[] fileBytes = new byte[fileLen];

                        iconStream.Read(fileBytes, 0, fileLen);
                        fileStream.Write(fileBytes, 0, fileLen);
                        fileStream.Close();
                        fileStream.Dispose();
                        // Stays empty when the resource is missing, so callers get "" rather than
                        // a path.
                        partTemplatePath = folderForWriting + "LLPartTemplate.PRTDOT";
                    }
                    iconStream.Close();
                    iconStream.Dispose();
                }
            }
            return partTemplatePath;
        }


        /// <summary>
        /// This function is used to load a image file as a icon
        /// </summary>
        /// <param name="SourceFile"></param>
        /// <returns></returns>
        public static Icon GetIconFromImage(string SourceFile)
        {
            try
            {
                Image icon = Image.FromFile(SourceFile);
                // The image loaded from the file is never disposed, so the source file stays
                // locked while it is alive. GetHicon returns a GDI handle that Icon.FromHandle
                // does not take ownership of.
                return System.Drawing.Icon.FromHandle(((Bitmap)icon).GetHicon());
            }
            catch (Exception ex)//Case where icon cannot be loaded
            {
            }
            return null;
        }


        /// <summary>
        /// This function is used to get a bmp file from a png file. Used while setting up the icon
        /// </summary>
        /// <param name="SourcePngFilePath"></param>
        /// <param name="BitmapWidth"></param>
        /// <param name="BitmapHeight"></param>
        /// <returns></returns>
        public static string GetBitmapFileFromPNG(string SourcePngFilePath, int BitmapWidth, int BitmapHeight)
        {
            //The format for the new file name is sourcepath + widthxheight.bmp
            string destFileName = SourcePngFilePath.Replace(".png", "_" +
                BitmapWidth.ToString() + "x" + BitmapHeight.ToString() + ".bmp");

            //Check if already exists
            DirectoryInfo dir = new DirectoryInfo(folderForWriting);
            FileInfo[] files = dir.GetFiles();
            string retPath = null;
            foreach (FileInfo file in files)
            {
                // FileInfo.Name holds only the file name, while destFileName keeps the full source
                // path, so a full path never matches here and the bitmap is redrawn each time.
                if (file.Name == destFileName)
                    retPath = file.FullName;
            }
            if (retPath == null)
            {
                try
                {
                    using (Bitmap bitmap = new Bitmap(BitmapWidth, BitmapHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                    {
                        //Draw the icon in the center of the image file
                        Graphics graphics = Graphics.FromImage(bitmap);
                        Image icon = Image.FromFile(SourcePngFilePath);
                        double leftX, topY;
                        // This is integer division done before the cast to double, so Math.Floor
                        // does nothing. For a 16 by 16 icon in 16 by 18, the left is 0 and the top
                        // is (18-16)/2 = 1.
                        leftX = (BitmapWidth - icon.Width) / 2;
                        int Xleft = (int)Math.Floor(leftX);
                        topY = (BitmapHeight - icon.Height) / 2;
                        int Ytop = (int)Math.Floor(topY);

                        graphics.DrawImage(icon, new Point(Xleft, Ytop));
                        retPath = destFileName;
                        // The file is written next to the source png, not in folderForWriting.
                        bitmap.Save(retPath, System.Drawing.Imaging.ImageFormat.Bmp);
                        bitmap.Dispose();
                        graphics.Dispose();
                        icon.Dispose();
                    }
                }
                catch (Exception ex)//Case where bitmap cannot be made
                {
                }
            }
            return retPath;
        }


        /// <summary>
        /// Returns icon of size 16x16 for use in the Menu Commands
        /// </summary>
        /// <param name="iconName"></param>
        /// <returns></returns>
        public static string GetMenuFormattedIcon(string iconName)
        {
            // The result is not used. The path is returned whether or not the file exists.
            bool fileExists = File.Exists(folderForWriting + iconName.Replace(".png", "_16x16_menu_icon.bmp"));
            return folderForWriting + iconName.Replace(".png", "_16x16_menu_icon.bmp");
        }


        /// <summary>
        /// Returns icon of size 16x18 for use in the Toolbar
        /// </summary>
        /// <param name="iconName"></param>
        /// <returns></returns>
        public static string GetToolbarFormattedIcon(string iconName)
        {
            bool fileExists = File.Exists(folderForWriting + iconName.Replace(".png", "_16x18.bmp"));
            return folderForWriting + iconName.Replace(".png", "_16x18.bmp");
        }


        public static string GetImageListLocation()
        {
            return folderForWriting + "imageList.bmp";
        }


        /// <summary>
        /// This function is to read the image ids from the output file
        /// </summary>
        /// <param name="ImageMapLocation"></param>
        /// <returns></returns>
        static Boolean ReadImageMap(string ImageMapLocation)
        {
            // When this returns false, the earlier dictionary is left as it was.
            if (!File.Exists(ImageMapLocation))
                return false;
            //initialize the dictionary
            imgListIndexes = new Dictionary<string, int>(200);
            string line;
            int imgIndex = 0;
            using (System.IO.StreamReader file = new System.IO.StreamReader(ImageMapLocation))
            {
                while (!file.EndOfStream)
                {
                    line = file.ReadLine();
                    // Only the first copy of a line gets an index, and later copies do not use up
                    // a number, so indexes stay contiguous from 0.
                    if (!imgListIndexes.ContainsKey(line))
                    {
                        imgListIndexes.Add(line, imgIndex++);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// This function returns the image list index for the icon name. -1 in case of not 
        /// found/error
        /// </summary>
        /// <param name="IconName"></param>
        /// <returns></returns>
        public static int GetImageListIndex(string IconName)
        {
            // A null name throws here, and so does calling this when no map was loaded.
            if (IconName == string.Empty)
                return -1;
            // Only the file name is looked up, so "C:\x\open.png" and "open.png" give the same
            // index.
            FileInfo file = new FileInfo(IconName);
            if (imgListIndexes.ContainsKey(file.Name))
            {
                return imgListIndexes[file.Name];
            }
            return -1;
        }

        /// <summary>
        /// This function is used to return the splash image path.
        /// </summary>
        public static string SplashImagePath
        {
            get
            {
                return splashImagePath;
            }
        }

        public static string ResourceFolder
        {
            get { return folderForWriting;}
        }

        public static void CheckVersionMatch()
        {
            try
            {
                string mapVersion = "-1";
                using (Stream iconStream = Assembly.GetCallingAssembly().GetManifestResourceStream("zalvitia.ImageMap.version.txt"))
                {
                    if (iconStream != null)
                    {
                        using (StreamReader reader = new StreamReader(iconStream))
                        {
                            mapVersion = reader.ReadLine();
                        }
                    }
                }

                string rennetorVersion = BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.GetResourceLocationVersion, new string[] {});
                if (mapVersion == rennetorVersion)
                    return;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Instead of using our own map, use the one provided by Java
        /// </summary>
        /// <param name="imageMapPath"></param>
        /// <param name="imageListPath"></param>
        public static void CreateImageLists(string imageMapPath, string imageListPath)
        {
            try
            {
                //We need to get all icons from the java section
                //Start with our own icons and then add the icons from the image list
                DirectoryInfo dir = null;
                string folderFullName = "";
                //The folder in which the icons generated so far are located
                string outputFolder = imageListPath;
                string outputImageMap = imageMapPath;
                // If both the image list bitmap and the map are already there, that cached pair is
                // reused and nothing is fetched from the Java side.
                if (File.Exists(outputFolder) && ReadImageMap(outputImageMap))
                    return;
                imgListIndexes = new Dictionary<string, int>(200);
                List<string> icons32Path = new List<string>();
                int imgIndex = 0;

                // These two always take indexes 0 and 1 if their files load. If either file is
                // missing, FromFile throws and the whole build is skipped.
                string[] svOnlyResources = { ResourceFolder + "NEW_16X16.png" , ResourceFolder + "OPEN_16X16.png" };
                foreach (string resource in svOnlyResources)
                {
                    FileInfo iconFile = new FileInfo(resource);
                    using(Image img = Image.FromFile(iconFile.FullName))
                    {
                        if (!imgListIndexes.ContainsKey(iconFile.Name))
                        {
                            imgListIndexes.Add(iconFile.Name, imgIndex++);
                            icons32Path.Add(iconFile.FullName);
                        }
                    }
                }

                string[] argumentvalue = null;

                if (argumentvalue == null)
                    argumentvalue = BridgeCommands.CallJava(BridgeCommands.CallJavaCmds.GetResourceLocationIcons,
                                                        new string[]{}).Split(',');

                // The first comma-separated entry is the icon folder and the rest are file names
                // inside it. If the folder does not exist, nothing is written.
                foreach (string CurFiles in argumentvalue)
                {
                    if (dir == null)
                    {
                        dir = new DirectoryInfo(CurFiles);
                        if (!dir.Exists)
                        {
                            return;
                        }
                        folderFullName = dir.FullName;
                    }
                    else
                    {
                        string imgFile = folderFullName+"\\"+CurFiles;
                        FileInfo iconFile = new FileInfo(imgFile);
                        if (iconFile.Exists)
                        {
                            using (Image img = Image.FromFile(iconFile.FullName))
                            {
                                // Only icons that are exactly 16 by 16 are added, which matches
                                // the 16-pixel slots in the image strip.
                                if ((img.Width)==16 && (img.Height ==16))//Accept only 16x16
                                {
                                    if (!imgListIndexes.ContainsKey(iconFile.Name))
                                    {
                                        imgListIndexes.Add(iconFile.Name, imgIndex++);
                                        icons32Path.Add(iconFile.FullName);
                                    }
                                }
                            }
                        }
                    }
                }
                
                //Finally create the image list for use with the toolbar
                CreateImageListFromPngs(icons32Path, outputFolder);
                //Create the file which is a map of the icons and their indexes
                CreateImageMapFile(imgListIndexes , outputImageMap);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// This function is used to convert the list of png files to 16x16 bmp files and chain 
        /// them as one long image
        /// </summary>
        /// <param name="IconFullNames"></param>
        /// <param name="OutputPath"></param>
        static void CreateImageListFromPngs(List<string> IconFullNames, string OutputPath)
        {
            try
            {
                //Create one image wide enough to chain all the icons together
                Bitmap masterIcon = new Bitmap(16 * (IconFullNames.Count), 16,
                                               System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                Graphics graphics = Graphics.FromImage(masterIcon);

                //Loop through the icons to draw each one into its slot
                int allocIndex;
                allocIndex = 0;
                foreach (string iconNameFile in IconFullNames)
                {
                    // These images and the Graphics object are never disposed, so the source png
                    // files stay locked until they are collected.
                    Image icon = Image.FromFile(iconNameFile);
                    graphics.DrawImage(icon, new Rectangle(16 * allocIndex, 0, 16, 16));
                    allocIndex++;

                }
                masterIcon.Save(OutputPath, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }


        /// <summary>
        /// This function is used to create a file which would store the (index, and names) of the 
        /// icons in the image map
        /// </summary>
        /// <param name="iconIndexes"></param>
        /// <param name="ImageMapLocation"></param>
        static void CreateImageMapFile(Dictionary<string, int> iconIndexes, string ImageMapLocation)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(ImageMapLocation))
                {
                    // Each line is one icon name, and its position in the file is its index, which
                    // is the format ReadImageMap reads back.
                    foreach (string key in iconIndexes.Keys)
                    {
                        writer.WriteLine(key);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
