/*
 * Locates the installation root by walking up from the folder of the assembly that holds Addin
 * until it finds a folder with both a plugins and a lib subfolder. It then caches that root and
 * both subfolders as forward-slash strings in static fields. The lazy getters all call SetPaths on
 * first use and share one resolved flag. GetCsPath builds the three jar paths on top of the
 * plugins folder. The settings folder comes from the user profile instead and is worked out again
 * on every read.
 */
using System;
using System.IO;
using System.Reflection;

namespace Rennetor.ComAddIn.AddIn
{
    public class CsPaths
    {
        /// <summary>
        /// GetCsPath maps each value; the last three name jar files inside the plugins folder.
        /// </summary>
        public enum CsPath
        {
            CsRoot,
            PluginsFolder,
            LibFolder,
            SettingsFolder,
            RennetorResourcePackageFile,
            RennetorExternalResourcePackageFile,
            RennetorUtilPackageFile,
        }

        /// <summary>
        /// Set only after SetPaths completes the search, so a failed search is tried again on the
        /// next getter call.
        /// </summary>
        private static bool _isPathsResolved = false;
        private static string _csRoot;
        private static string _pluginsFolder;
        private static string _libFolder;


        #region ====== [ Implementation methods ] ======

        /// <param name="csPath">A value of the <see cref="CsPath"/> enum.</param>
        public static string GetCsPath(CsPath csPath)
        {
            // Jar paths join the forward-slash plugins folder with Path.Combine, which inserts the
            // platform separator. On Windows, a root of C:\R gives
            // C:/R/plugins\com.rennetor.util_1.0.0.jar.
            switch (csPath)
            {
                case CsPath.CsRoot:
                    return CsRoot;
                case CsPath.PluginsFolder:
                    return CsPluginFolder;
                case CsPath.LibFolder:
                    return CsLibFolder;
                case CsPath.SettingsFolder:
                    return CsSettingsFolder;
                case CsPath.RennetorResourcePackageFile:
                    return Path.Combine(CsPluginFolder, "com.rennetor.resources_1.0.0.jar");
                case CsPath.RennetorExternalResourcePackageFile:
                    return Path.Combine(CsPluginFolder, "com.rennetor.externalresources_1.0.0.jar");
                case CsPath.RennetorUtilPackageFile:
                    return Path.Combine(CsPluginFolder, "com.rennetor.util_1.0.0.jar");
                default:
                    // Reached only by a value cast from an integer outside the enum.
                    throw new ArgumentOutOfRangeException("csPath");
            }
        }

        private static void SetPaths()
        {
            // The three flags drive both the loop below and the final check after the try block.
            bool rootFound = false;
            bool pluginFound = false;
            bool libFound = false;
            Assembly csAssembly = Assembly.GetAssembly(typeof(Addin));
            if (csAssembly != null)
            {
                // The search starts in the folder that contains the assembly file itself.
                FileInfo csFileInfo = new FileInfo(csAssembly.Location);
                try
                {
                    DirectoryInfo csParentFolder = csFileInfo.Directory;
                    // Each pass lists only the direct subfolders of the current folder, and names
                    // must compare equal as a whole. If no ancestor qualifies, the climb ends at a
                    // null Parent, and the resulting exception is rethrown below with the assembly
                    // location in its message.
                    while (!rootFound)
                    {
                        foreach (DirectoryInfo dInfo in csParentFolder.GetDirectories())
                        {
                            if (dInfo.Name.CompareTo("plugins") == 0)
                                pluginFound = true;
                            else if (dInfo.Name.CompareTo("lib") == 0)
                                libFound = true;
                        }

                        if (pluginFound && libFound)
                            rootFound = true;
                        else
                            csParentFolder = csParentFolder.Parent;
                    }
                    _csRoot = csParentFolder.FullName;
                    // Insert at the string's length appends the subfolder name, then every
                    // backslash becomes a slash. For example, C:\Prog\R gives C:/Prog/R/plugins.
                    _pluginsFolder = csParentFolder.FullName.Insert(csParentFolder.FullName.Length,
                                                                    "\\plugins").Replace(
                                                                        "\\",
                                                                        "/");
                    _libFolder = csParentFolder.FullName.Insert(csParentFolder.FullName.Length, "\\lib").Replace(
                        "\\",
                        "/");
                    // The root is converted last, after both subfolder paths were built from the
                    // unconverted FullName.
                    _csRoot = _csRoot.Replace("\\", "/");
                    _isPathsResolved = true;
                }
                catch (Exception e)
                {
                    String message = "Could not find root directory from " + csAssembly.Location;
                    throw new Exception(message, e);
                }
            }
            // Also reached when GetAssembly returned null, since no flag was set in that case.
            if (!(rootFound && pluginFound && libFound))
            {
                String message = "Could not set cspaths";
                throw new Exception(message);
            }
            return;
        }

        /// <value>The cs root.</value>
        public static string CsRoot
        {
            get
            {
                // Any getter resolves all three paths on its first read; a failed resolve throws
                // from the getter itself.
                if (!_isPathsResolved)
                {
                    SetPaths();
                }
                return _csRoot;
            }
        }

        /// <value>The cs plugin folder.</value>
        public static string CsPluginFolder
        {
            get
            {
                if (!_isPathsResolved)
                {
                    SetPaths();
                }
                return _pluginsFolder;
            }
        }


        /// <value>The cs lib folder.</value>
        public static string CsLibFolder
        {
            get
            {
                if (!_isPathsResolved)
                {
                    SetPaths();
                }
                return _libFolder;
            }
        }


        /// <value>The cs settings folder.</value>
        public static string CsSettingsFolder
        {
            get 
            {
                // Two levels above LocalApplicationData is normally the user profile. For example,
                // C:\Users\name\AppData\Local gives C:\Users\name/.rennetor/v42a.
                string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                DirectoryInfo userFolderInfo = new DirectoryInfo(localAppDataPath);
                // If the folder has fewer than two ancestors, the highest one reached is used.
                if (userFolderInfo.Parent != null)
                {
                    userFolderInfo = userFolderInfo.Parent;
                    if (userFolderInfo.Parent != null)
                    {
                        userFolderInfo = userFolderInfo.Parent;
                    }
                }

                // Rebuilt on every read and independent of SetPaths and its cached fields.
                return userFolderInfo.FullName + "/.rennetor/v42a";
            }
        }

        #endregion // end :  #region ====== [ Implementation methods ] ======

    } // end of class CsPaths
} // end : namespace Rennetor.ComAddIn.AddIn
