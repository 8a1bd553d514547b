/*
 * Decides which of several installed live-link add-in versions drives SolidWorks' One-Window
 * feature. The choice is kept in the registry through RegistryHandler, and the other loaded
 * versions are enabled or disabled to match it. The constructor adds this version's menu items and
 * fills the static dictionary of registered add-ins that the later static methods loop over, so it
 * (or InitializeVersionDictionary) must run before those loops see anything. The selection is
 * written by SetOneWindowToUse and the first-run path, and read back by UpdateAddinsEnableStatus,
 * GetEnableStatus and UpdateAddinsOpenSaveMphMenuItem. A separate "started" registry value, behind
 * its own named mutex, tells whether a session runs now and in which process. Other versions are
 * reached only by reflection on method names, and a version whose type lacks a named method is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.Common;
using zalvitia.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace zalvitia
{
    /// <summary>
    /// Coordinates which installed live-link version owns the shared "One-Window Version@RENNETOR"
    /// menu. State is static, so the last constructed instance's add-in name and the registry
    /// snapshot are shared by every static method in this process. Named mutexes serialize registry
    /// reads and writes across processes.
    /// </summary>
    class VersionHandler
    {
        /// <summary>
        /// In-process lock used only by GetEnableStatus. It keeps threads of this process from
        /// running that method's selection check at the same time. The named mutexes below are what
        /// coordinate across processes.
        /// </summary>
        private static readonly object _rennetorOneWindowAddinEnableLocker = new object();

        /// <summary>
        /// Named operating-system mutex. Every process that opens a mutex with this exact string
        /// shares it, so all versions using the same name serialize access to the "started"
        /// registry value.
        /// </summary>
        private const string rennetorOneWindowStartedMutex_id = "RENNETOR one-window started";

        /// <summary>
        /// Mutex taken by every path that writes the selected version: SetOneWindowToUse,
        /// SetOneWindowToUseForSupportedVersions, UpdateAddinsEnableStatus and GetEnableStatus.
        /// </summary>
        private const string _rennetorOneWindowSetSelectionMutex_id = "RENNETOR one-window set version";

        /// <summary>
        /// Separate from the set mutex. GetSelectedOneWindowToUse therefore does not wait for a
        /// writer that holds only the set mutex.
        /// </summary>
        private const string _rennetorOneWindowGetSelectionMutex_id = "RENNETOR one-window get version";

        /// <summary>
        /// Read through SwAddin on every access, so each call uses whatever application object
        /// SwAddin holds at that moment.
        /// </summary>
        private static ISldWorks SwApp => SwAddin.SwApp;

        /// <summary>
        /// Set by the constructor. RemoveVersionFromMenu uses it to find this version's menu entry,
        /// and GetSelectedVersion writes it to the log.
        /// </summary>
        private static string _addinName;

        private static bool _isOlderVersionsCompatible = true;

        /// <summary>
        /// Maps each registered add-in name to the value passed to SwApp.GetAddInObject. It stays
        /// empty until the constructor or InitializeVersionDictionary fills it, and until then
        /// every loop over it does nothing.
        /// </summary>
        private static Dictionary<string, string> _versionDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Registers this version's entry under the shared menu and names its two callbacks. If no
        /// selection has been stored yet, it also makes this version the selected one. Any
        /// exception is only logged, so a failure partway leaves the menu partly built.
        /// </summary>
        public VersionHandler(int cookie, string addinName, List<System.Reflection.MethodInfo> methodList)
        {
            try
            {
                _addinName = addinName;
                // Replaces the whole snapshot, so the last add-in constructed in this process
                // determines what the static methods loop over.
                _versionDictionary = RegistryHandler.GetRegisteredRennetorAddins();
                DebugMsgOutputer.writeToFile(addinName + " got cookie = " + cookie, LogLevel.Verbose);
                MenuHandler.AddRennetorTopMenu(SwApp);

                // Writes a selection only when none exists, so the first version to start becomes
                // the default and later versions do not overwrite it.
                if (!RegistryHandler.VersionRegKeyExist(SwApp))
                {
                    RegistryHandler.SetVersionRegValue(SwApp, addinName);
                }

                // Builds a callback-name suffix from the add-in name. For example, "LiveLink for
                // RENNETOR (4.2)" becomes " (4.2)", then "__4_2_", then trimmed to "4_2". This
                // gives "SetOneWindowToUse_4_2".
                string versionNumber = Regex.Replace(addinName.Replace("LiveLink for RENNETOR", ""), "[ .()]", "_").Trim('_');

                string oneWindowMethodName = "SetOneWindowToUse_" + versionNumber;
                // The names added here must be the same strings passed to AddMenuItem4 below as
                // the callback and enable-status method names.
                methodList.Add(new MethodHandler(oneWindowMethodName));

                // For the 4.2 example above this gives "SW_ENABLE_SetOneWindowToUse_4_2".
                string oneWindowEnableStatusMethodName = $"SW_ENABLE_{oneWindowMethodName}";
                methodList.Add(new MethodHandler(oneWindowEnableStatusMethodName));

                // The "@" separators place the item named after the add-in inside the One-Window
                // Version submenu. SolidWorks keeps separate menus for no document, parts and
                // assemblies, so the item is added three times. RemoveVersionFromMenu removes it
                // from the same three document types.
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocNONE,     cookie, addinName + "@One-Window Version@RENNETOR", 0, oneWindowMethodName, oneWindowEnableStatusMethodName, "", "");
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocPART,     cookie, addinName + "@One-Window Version@RENNETOR", 0, oneWindowMethodName, oneWindowEnableStatusMethodName, "", "");
                SwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, cookie, addinName + "@One-Window Version@RENNETOR", 0, oneWindowMethodName, oneWindowEnableStatusMethodName, "", "");
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Result of GetOneWindowAddinStarted, which compares the stored start time with running
        /// SolidWorks processes.
        /// </summary>
        public enum OneWindowAddinStarted
        {
            No,
            YesInSameProces,
            YesInDifferentProcess
        }


        /// <summary>
        /// Refreshes only the dictionary snapshot. It does not touch _addinName or the menus.
        /// </summary>
        public static void InitializeVersionDictionary()
        {
            _versionDictionary = RegistryHandler.GetRegisteredRennetorAddins();
        }



        /// <summary>
        /// Removes this version's item for each of the three document types. The shared parent menu
        /// is removed only once it has no submenus left, so whichever version unloads last cleans
        /// it up. Any exception is logged and stops the remaining removals.
        /// </summary>
        public void RemoveVersionFromMenu()
        {
            try
            {
                int[] docTypes = { (int)swDocumentTypes_e.swDocNONE, (int)swDocumentTypes_e.swDocPART, (int)swDocumentTypes_e.swDocASSEMBLY };
                string rennetorReference = "@One-Window Version@RENNETOR";

                foreach (int docType in docTypes)
                {
                    SwApp.RemoveMenu(docType, _addinName + rennetorReference, null);
                    // A null or empty array means no version still has an item under the shared
                    // menu for this document type.
                    string[] rootMenu = (string[])((Frame)SwApp.Frame()).GetSubMenus(docType, rennetorReference);
                    if (rootMenu == null || rootMenu.Length == 0)
                    {
                        SwApp.RemoveMenu(docType, rennetorReference, null);
                    }
                }

            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Returns the text between the first "(" and the first ")", for example "4.2" from
        /// "LiveLink for RENNETOR (4.2)". It returns "" when either bracket is missing. If ")"
        /// comes before "(", Substring throws, and the catch also yields "".
        /// </summary>
        public static string GetLiveLinkVersionNumber(string addinName)
        {
            string addinVersionNumber = "";
            try
            {
                int index1 = addinName.IndexOf("(");
                int index2 = addinName.IndexOf(")");
                if (index1 != -1 && index2 != -1)
                    return addinName.Substring(index1 + 1, index2 - index1 - 1);
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeToFile("Error extracting LiveLink verison number.", LogLevel.Verbose);
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            return addinVersionNumber;
        }

        /// <summary>
        /// Returns true only when the add-in type has public SetActiveParameterListHandler and
        /// GetParameterListHandler methods. The handler object returned by invoking
        /// GetParameterListHandler must also be non-null and offer RetrieveParameterList and
        /// AddToParameterList. Any exception gives false, for example an ambiguous overload in
        /// GetMethod or a failing Invoke.
        /// </summary>
        private static bool AddinContainsParameterHandlingInterfaces(object addin, Type addinType)
        {
            try
            {
                var methodSetActive = addinType.GetMethod("SetActiveParameterListHandler");
                if (methodSetActive == null)
                {
                    return false;
                }
                var methodGetParameterListHandler = addinType.GetMethod("GetParameterListHandler");
                if (methodGetParameterListHandler == null)
                {
                    return false;
                }
                // Invoked with no arguments, so a GetParameterListHandler that takes parameters
                // throws here and the catch returns false.
                var activeParameterListHandler = methodGetParameterListHandler.Invoke(addin, null);
                if (activeParameterListHandler == null)
                {
                    return false;
                }
                var type = activeParameterListHandler.GetType();
                var methodRetrieveParameterList = type.GetMethod("RetrieveParameterList");
                if (methodRetrieveParameterList == null)
                {
                    return false;
                }
                var methodAddToParameterList = type.GetMethod("AddToParameterList");
                if (methodAddToParameterList == null)
                {
                    return false;
                }
                var methodRemoveFromParameterList = type.GetMethod("RemoveFromParameterList");
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static Version GetAssemblyFileVersion(Type objectType)
        {
            try
            {
                return new Version(FileVersionInfo.GetVersionInfo(objectType.Assembly.Location).FileVersion);
            }
            catch (Exception)
            {
                return new Version(4, 1, 0, 0); // Set version to 4.1 if any error when trying to retrieve assembly file version
            }
        }


        /// <summary>
        /// Works in three stages. It unloads older modules, checks that the current add-in exposes
        /// the parameter-list methods, and compares its file version with every loaded registered
        /// add-in. The first newer version returns false at once, before any wiring happens. Older
        /// versions that expose the same methods are collected and linked to the current add-in.
        /// The method returns true when no loaded version is newer.
        /// </summary>
        public static bool IsHighestLiveLinkVersion(object currentAddin)
        {
            var activeParameterListHandlers = new List<object>();
            Type type;
            var currentType = currentAddin.GetType();

            // Unloads older AddIn versions
            foreach (var process in Process.GetCurrentProcess().Modules)
            {
                // Only modules whose file name contains "garrono" are considered. Unlike
                // GetAssemblyFileVersion, an unparsable version here throws to the caller.
                if (process is ProcessModule thisProcess && thisProcess.FileName.Contains("garrono"))
                {
                    var loadedVersion =  new Version(thisProcess.FileVersionInfo.FileVersion);
                    var currentVersion = new Version(FileVersionInfo.GetVersionInfo(currentType.Assembly.Location).FileVersion);
                    var specialVersion = new Version(4, 4, 0, 0);
                    if (loadedVersion < currentVersion && loadedVersion < specialVersion)
                    {
                        DebugMsgOut.writeToFile("FilePath: " + thisProcess.FileVersionInfo.FileName, LogLevel.Verbose);
                        SwApp.UnloadAddIn(thisProcess.FileVersionInfo.FileName);
                    }
                }
            }


            // Returns false when the current add-in cannot take part in handler sharing, whatever
            // versions are loaded.
            if (!AddinContainsParameterHandlingInterfaces(currentAddin, currentType))
            {
                return false;
            }
            var currentVersionNumbers = GetAssemblyFileVersion(currentType);

            foreach (var pair in _versionDictionary)
            {
                object additionalAddin = SwApp.GetAddInObject(pair.Value);
                if (additionalAddin != null)
                {
                    type = additionalAddin.GetType();
                    var additionalAddinVersion = GetAssemblyFileVersion(type);

                    // An equal version is skipped, so the current add-in's own dictionary entry is
                    // neither collected nor treated as newer.
                    if (currentVersionNumbers != additionalAddinVersion)
                    {
                        // For example, with current 4.3 and loaded 4.2 and 4.3, the 4.2 add-in is
                        // collected and the 4.3 entry is skipped. A loaded 4.4 takes the else
                        // branch and returns false.
                        if (currentVersionNumbers > GetAssemblyFileVersion(type))
                        {
                            if (AddinContainsParameterHandlingInterfaces(additionalAddin, type))
                            {
                                activeParameterListHandlers.Add(additionalAddin);
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            // Each older add-in receives the current add-in's handler object through
            // SetActiveParameterListHandler. The current add-in receives each older one through
            // SetShowParameterPMPDelegate. Both steps happen only when GetParameterListHandler
            // exists.
            if (activeParameterListHandlers.Count > 0)
            {
                type = currentAddin.GetType();
                var getActParamListHandler = currentType.GetMethod("GetParameterListHandler");
                var setParameterPmpDelegate = currentType.GetMethod("SetShowParameterPMPDelegate");

                if (getActParamListHandler != null)
                {
                    var activeParameterListHandler = getActParamListHandler.Invoke(currentAddin, null);

                    foreach (var additionalAddin in activeParameterListHandlers)
                    {
                        type = additionalAddin.GetType();
                        var setActiveParameterListHandlerWithObject = type.GetMethod("SetActiveParameterListHandler");
                        if (setActiveParameterListHandlerWithObject != null)
                        {
                            setActiveParameterListHandlerWithObject.Invoke(additionalAddin, new object[] { activeParameterListHandler });
                        }

                        if (setParameterPmpDelegate != null)
                        {
                            setParameterPmpDelegate.Invoke(currentAddin, new object[] { additionalAddin });
                        }
                    }
                }

                // Registering the selections delegate does not depend on GetParameterListHandler,
                // so it runs even when the block above was skipped.
                var setSelectionsPmpDelegate = currentType.GetMethod("SetShowSelectionsPMPDelegate");
                if (setSelectionsPmpDelegate != null)
                {
                    foreach (var additionalAddin in activeParameterListHandlers)
                    {
                        type = additionalAddin.GetType();
                        if (setSelectionsPmpDelegate != null)
                        {
                            setSelectionsPmpDelegate.Invoke(currentAddin, new[] { additionalAddin });
                        }
                    }
                }
            }
            return true;
        }

        public static bool IsCurrentVersionSupported(ISldWorks iSwApp)
        {
            bool versionIsSupported = false;
            try
            {
                // Takes the text before the first dot, for example "31" from "31.2.0". That text
                // must match a supported entry exactly, so "31" does not match "031". Any
                // exception is logged and gives false.
                string currentSwMajorVersion = iSwApp.RevisionNumber().Split('.')[0];
                foreach (string supportedSwMajorVersion in ResourceHandler.GetSupportedMajorVersions())
                {
                    // If the major version is supported return true
                    if (supportedSwMajorVersion.CompareTo(currentSwMajorVersion) == 0)
                    {
                        versionIsSupported = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            return versionIsSupported;
        }


        public static void CheckIfFirstTimeStarted(string addinName)
        {
            try
            {
                Version addinVersion = RegistryHandler.GetRegisteredVersion(addinName);
                List<Version> runnedVersions = RegistryHandler.GetPreviouslyRunnedVersions();

                bool addinStartedFirstTime = true;
                foreach (Version runnedVersion in runnedVersions)
                {
                    if (runnedVersion.Major == addinVersion.Major
                        && runnedVersion.Minor == addinVersion.Minor
                        && runnedVersion.Build == addinVersion.Build)
                    {
                        addinStartedFirstTime = false;
                    }
                }

                if (addinStartedFirstTime)
                {
                    RegistryHandler.AddAddinToStarted(addinName);
                    SetOneWindowToUseForSupportedVersions(addinName);
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Under the set mutex, walks each supported major version's stored selection. An empty one
        /// receives this add-in's name. A different one receives whichever of the two names
        /// GetLatestVersion picks. An equal one is left alone. For example, stored "(4.2)" against
        /// a new 4.3 add-in becomes the 4.3 name.
        /// </summary>
        public static void SetOneWindowToUseForSupportedVersions(string addinName)
        {
            try
            {
                using (var rennetorSetOneWindowToUseForSupportedVersionMutex = new Mutex(false, _rennetorOneWindowSetSelectionMutex_id))
                {
                    DebugMsgOutputer.writeToFile("Addin with name = " + addinName + " inside SetOneWindowToUseForSupportedVersions", LogLevel.Normal);

                    // The mutex is created unowned and then waited on. Disposing it does not
                    // release it, so it is released explicitly once the registry work is done.
                    rennetorSetOneWindowToUseForSupportedVersionMutex.WaitOne();
                    try
                    {
                    foreach (string supportedSwMajorVersion in ResourceHandler.GetSupportedMajorVersions())
                    {
                        string registeredAddin = RegistryHandler.GetVersionRegValue(supportedSwMajorVersion);
                        if (registeredAddin.CompareTo(addinName) != 0)
                        {
                            if (registeredAddin.Length == 0)
                            {
                                RegistryHandler.SetVersionRegValue(addinName, supportedSwMajorVersion);
                            }
                            else
                            {
                                RegistryHandler.SetVersionRegValue(GetLatestVersion(addinName, registeredAddin), supportedSwMajorVersion);
                            }

                        }
                    }
                    }
                    finally
                    {
                        // Released in finally, so an exception inside the loop does not leave the
                        // mutex held. The outer catch then logs it.
                        rennetorSetOneWindowToUseForSupportedVersionMutex.ReleaseMutex();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        public static string GetLatestVersion(string addinName1, string addinName2)
        {
            try
            {
                Version version1 = RegistryHandler.GetRegisteredVersion(addinName1);
                Version version2 = RegistryHandler.GetRegisteredVersion(addinName2);
                if (version1 != null && version2 != null)
                {
                    return version1 >= version2 ? addinName1 : addinName2;
                }
                return version1 != null ? addinName1 : addinName2;
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
                return addinName1;
            }
        }


        /// <summary>
        /// Writes the chosen name as the current SolidWorks selection under the set mutex. When an
        /// old 4.2 that cannot be disabled is loaded, the choice is forced to 4.2. If a One-Window
        /// session has already started, a restart notice is shown before the write.
        /// </summary>
        public static void SetOneWindowToUse(string addinName)
        {
            try
            {
                using (var rennetorOneWindowSetEnableMutex = new Mutex(false, _rennetorOneWindowSetSelectionMutex_id))
                {
                    DebugMsgOutputer.writeToFile(
                        "Addin with name = " + addinName + " inside SetOneWindowToUse", LogLevel.Normal);
                    rennetorOneWindowSetEnableMutex.WaitOne();
                    try
                    {

                    // A request for any other version shows the update dialog. Even a request for
                    // 4.2 continues into the forced 4.2 handling below.
                    if (IsOldNonCompatible42Active())
                    {
                        if (addinName.CompareTo("LiveLink for RENNETOR (4.2)") != 0)
                        {
                            string msg = "To select this One-Window version open the Add-Ins dialog box from the Tools menu, then deselect the Start Up check box for the LiveLink for RENNETOR (4.2) add-in, and restart SolidWorks. You can also apply the latest RENNETOR 4.2 update from the link below:";
                            new UpdateDialog
                            {
                                Message = msg
                            }.ShowDialog();
                        }
                        addinName = "LiveLink for RENNETOR (4.2)";
                        if (RegistryHandler.GetVersionRegValue(SwApp).CompareTo(addinName) != 0)
                        {
                            RegistryHandler.SetVersionRegValue(SwApp, addinName);
                            // Returns early after switching to 4.2. The finally block still
                            // releases the set mutex, and the started-state check below is
                            // skipped.
                            return;
                        }
                    }

                    // The started mutex is taken here while the set mutex is held, so the two are
                    // acquired in that order.
                    var oneWindowAddinStarted = GetOneWindowAddinStarted();
                    switch (oneWindowAddinStarted)
                    {
                        case OneWindowAddinStarted.YesInSameProces:
                            {
                                var caption = "RENNETOR";
                                string message = "SolidWorks_needs_to_be_restarted_for_the_change_to_take_effect";
                                message = message.Localize();
                                new InfoDialog
                                {
                                    Message = message,
                                    Caption = caption,
                                    Icon = System.Drawing.Icon.FromHandle(Properties.Resources.rennetor_medium.GetHicon()),
                                    ShowIcon = true
                                }.ShowDialog();
                            }
                            // After the notice, control jumps to the No case, so the registry
                            // write still happens. The selection takes effect after the restart
                            // the dialog asks for.
                            goto case OneWindowAddinStarted.No;
                        case OneWindowAddinStarted.YesInDifferentProcess:
                            {
                                var caption = "RENNETOR";
                                string message = "SolidWorks_needs_to_be_restarted_for_the_change_to_take_effect";
                                message = message.Localize();
                                new InfoDialog
                                {
                                    Message = message,
                                    Caption = caption,
                                    Icon = System.Drawing.Icon.FromHandle(Properties.Resources.rennetor_medium.GetHicon()),
                                    ShowIcon = true
                                }.ShowDialog();
                            }
                            goto case OneWindowAddinStarted.No;
                        case OneWindowAddinStarted.No:
                            // Reached from all three defined values, so every path without the
                            // early 4.2 return stores the selection.
                            RegistryHandler.SetVersionRegValue(SwApp, addinName);
                            DebugMsgOutputer.writeToFile(
                                "Addin with name = " + addinName + " sets version to use", LogLevel.Normal);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    }
                    finally
                    {
                        rennetorOneWindowSetEnableMutex.ReleaseMutex();
                    }

                }
            }

            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }


        /// <summary>
        /// First forces the 4.2 selection if needed. GetSelectedVersion then replaces a stored
        /// selection that is not loaded. Add-ins are enabled or disabled only when no One-Window
        /// session has started, so a running session keeps its current add-in.
        /// </summary>
        public static void UpdateAddinsEnableStatus()
        {
            DebugMsgOutputer.writeToFile("Inside UpdateAddinsEnableStatus", LogLevel.Normal);
            try
            {
                if (IsOldNonCompatible42Active() && RegistryHandler.GetVersionRegValue(SwApp).CompareTo("LiveLink for RENNETOR (4.2)") != 0)
                {
                    using (var rennetorOneWindowSetEnableMutex = new Mutex(false, _rennetorOneWindowSetSelectionMutex_id))
                    {
                        rennetorOneWindowSetEnableMutex.WaitOne();
                        try
                        {
                            RegistryHandler.SetVersionRegValue(SwApp, "LiveLink for RENNETOR (4.2)");
                        }
                        finally
                        {
                            rennetorOneWindowSetEnableMutex.ReleaseMutex();
                        }
                    }
                }

                // The result is discarded; the call is made for its side effect of writing a
                // loaded version when the stored one is not loaded.
                GetSelectedVersion();
                switch (GetOneWindowAddinStarted())
                {
                    case OneWindowAddinStarted.No:
                        DisableEnableAddins();
                        // Jumps to an empty case, which only breaks, so the started cases do
                        // nothing.
                        goto case OneWindowAddinStarted.YesInSameProces;
                    case OneWindowAddinStarted.YesInSameProces:
                    case OneWindowAddinStarted.YesInDifferentProcess:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        public static string GetSelectedOneWindowToUse(ISldWorks iSwApp)
        {
            try
            {
                using (var rennetorGetOneWindowToUseMutex = new Mutex(false,
                    _rennetorOneWindowGetSelectionMutex_id))
                {
                    DebugMsgOutputer.writeToFile(
                        " inside GetSelectedOneWindowToUse", LogLevel.Normal);

                    rennetorGetOneWindowToUseMutex.WaitOne();
                    try
                    {
                        // Returning inside try still runs the finally block, so the mutex is
                        // released before the value leaves the method. Any exception yields "".
                        return RegistryHandler.GetVersionRegValue(iSwApp);
                    }
                    finally
                    {
                        rennetorGetOneWindowToUseMutex.ReleaseMutex();
                    }
                }
            }

            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            return "";
        }

        /// <summary>
        /// Stores false as the started flag under the started mutex, while
        /// ResetOneWindowAddinStarted stores true. The flag's meaning and the start time stored
        /// with it are handled by RegistryHandler.
        /// </summary>
        public static void SetOneWindowAddinStarted()
        {
            try
            {
                DebugMsgOutputer.writeToFile(("Thread : " + Thread.CurrentThread.ManagedThreadId + " in Process : " + Process.GetCurrentProcess().Id + " has entered SetOneWindowAddinStarted."), LogLevel.Normal);
                using (var rennetorOneWindowStarted = new Mutex(false, rennetorOneWindowStartedMutex_id))
                {
                    rennetorOneWindowStarted.WaitOne();
                    DebugMsgOutputer.writeToFile(("Thread : " + Thread.CurrentThread.ManagedThreadId + " in Process : " + Process.GetCurrentProcess().Id + " has entered protected rennetorOneWindowStartedMutex_id area."), LogLevel.Normal);
                    try
                    {
                        RegistryHandler.SetOwStartedRegValue(false);
                    }
                    finally
                    {
                        rennetorOneWindowStarted.ReleaseMutex();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        public static OneWindowAddinStarted GetOneWindowAddinStarted()
        {
            using (var rennetorOneWindowStarted = new Mutex(false, rennetorOneWindowStartedMutex_id))
            {
                rennetorOneWindowStarted.WaitOne();
                DebugMsgOutputer.writeToFile(
                    "Thread : " + Thread.CurrentThread.ManagedThreadId + " in Process : " + Process.GetCurrentProcess().Id + " has entered protected rennetorOneWindowStartedMutex_id area.", LogLevel.Normal);
                try
                {

                    // The stored value is split on ";". Its second field must equal the decimal
                    // text of a SLDWORKS process's StartTime.ToFileTime(). A match with this
                    // SolidWorks process ID gives YesInSameProces; a match with another process
                    // gives YesInDifferentProcess. No match gives No.
                    string[] registry_value = RegistryHandler.GetOwStartedRegValue().Split(';');
                    var startTime = registry_value[1];
                    var processes = Process.GetProcessesByName("SLDWORKS");
                    foreach (var p in processes)
                    {
                        if (p.StartTime.ToFileTime().ToString().CompareTo(startTime) == 0)
                        {
                            if (p.Id == SwApp.GetProcessID())
                            {
                                return OneWindowAddinStarted.YesInSameProces;
                            }
                            return OneWindowAddinStarted.YesInDifferentProcess;
                        }
                    }
                    return OneWindowAddinStarted.No;
                }

                catch (Exception ex)
                {
                    DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.Normal);
                }
                finally
                {
                    rennetorOneWindowStarted.ReleaseMutex();
                }
                return OneWindowAddinStarted.No;
            }
        }

        /// <summary>
        /// Stores true as the started flag. Exceptions from the registry write are logged, and the
        /// mutex is still released.
        /// </summary>
        public static void ResetOneWindowAddinStarted()
        {
            using (var rennetorOneWindowStarted = new Mutex(false, rennetorOneWindowStartedMutex_id))
            {
                rennetorOneWindowStarted.WaitOne();
                DebugMsgOutputer.writeToFile(
                    "Thread : " + Thread.CurrentThread.ManagedThreadId + " in Process : " + Process.GetCurrentProcess().Id + " has entered protected rennetorOneWindowStartedMutex_id area.", LogLevel.Normal);
                try
                {
                    RegistryHandler.SetOwStartedRegValue(true);
                }
                catch (Exception ex)
                {
                    DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.Normal);
                }
                finally
                {
                    rennetorOneWindowStarted.ReleaseMutex();
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Returns true only when three things hold: the add-in registered under the exact 4.2 name
        /// is loaded, its object type is named CallbackHandler, and that type has no public
        /// DisableAddin method. Such an add-in cannot be switched off by DisableEnableAddins, which
        /// is why callers force the selection to 4.2. Any exception gives false.
        /// </summary>
        internal static bool IsOldNonCompatible42Active()
        {
            try
            {
                DebugMsgOutputer.writeToFile("Calling IsOldNonCompatible42ActiveAndNotSelected()", LogLevel.Normal);
                RegistryHandler.GetVersionRegValue(SwApp);

                foreach (var pair in _versionDictionary)
                {
                    if (pair.Key.CompareTo("LiveLink for RENNETOR (4.2)") == 0)
                    {
                        object addin = SwApp.GetAddInObject(pair.Value);
                        if (addin != null)
                        {
                            Type type = addin.GetType();
                            if (type.Name.CompareTo("CallbackHandler") == 0)
                            {
                                if (type.GetMethod("DisableAddin") == null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            return false;
        }

        /// <summary>
        /// For each loaded add-in whose type is named CallbackHandler, calls DisableAddin unless
        /// its name equals the stored selection, which gets EnableAddin instead. Other types are
        /// not touched. An exception is logged and stops the loop, so later add-ins keep their
        /// previous state.
        /// </summary>
        private static void DisableEnableAddins()
        {
            try
            {
                DebugMsgOutputer.writeToFile("Calling DisableAllNotSelectedAddins()", LogLevel.Normal);
                var currentVersion = RegistryHandler.GetVersionRegValue(SwApp);

                foreach (var pair in _versionDictionary)
                {
                    object addin = SwApp.GetAddInObject(pair.Value);
                    if (addin != null)
                    {
                        Type type = addin.GetType();
                        if (type.Name.CompareTo("CallbackHandler") == 0)
                        {
                            if (pair.Key.CompareTo(currentVersion) != 0)
                            {
                                var method = type.GetMethod("DisableAddin");
                                if (method != null)
                                {
                                    method.Invoke(addin, null);
                                }
                            }
                            else
                            {
                                var method = type.GetMethod("EnableAddin");
                                if (method != null)
                                {
                                    method.Invoke(addin, null);
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Runs only when no One-Window session has started. For each loaded CallbackHandler that
        /// is not selected, it removes the .mph open and save-as items. Then it calls
        /// AddOpenSaveMphMenuItem on the selected add-in.
        /// </summary>
        internal static void UpdateAddinsOpenSaveMphMenuItem()
        {
            try
            {
                DebugMsgOutputer.writeToFile("Calling UpdateAddinsOpenSaveMphMenuItem()", LogLevel.Normal);
                if (GetOneWindowAddinStarted() == OneWindowAddinStarted.No)
                {
                    var currentVersion = RegistryHandler.GetVersionRegValue(SwApp);
                    object addinToEnable = null;
                    foreach (var pair in _versionDictionary)
                    {
                        object addin = SwApp.GetAddInObject(pair.Value);
                        if (addin != null)
                        {
                            Type type = addin.GetType();
                            if (type.Name.CompareTo("CallbackHandler") == 0)
                            {
                                if (pair.Key.CompareTo(currentVersion) == 0)
                                {
                                    var method = type.GetMethod("AddOpenSaveMphMenuItem");
                                    if (method != null)
                                    {
                                        addinToEnable = addin;
                                    }
                                }
                                else
                                {
                                    // A failure for one add-in is caught here, so the loop
                                    // continues with the remaining add-ins.
                                    try
                                    {
                                        // Reads the other add-in's private instance field by
                                        // reflection to get the cookie its menu items were
                                        // registered with. A field of another type throws at the
                                        // cast and is caught below.
                                        var field = type.GetField("_cookie",
                                                        System.Reflection.BindingFlags.NonPublic |
                                                        System.Reflection.BindingFlags.Instance);
                                        if (field != null)
                                        {
                                            var cookie = (int) field.GetValue(addin);
                                            Trace.WriteLine(string.Format("Removing open and save menus for addin {0}, with cookie: {1}", pair.Key, cookie));
                                            RemoveOpenAndSaveMphFileMenu(cookie);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Trace.WriteLine(e);
                                        DebugMsgOutputer.writeExceptionToFile(e);
                                    }
                                }
                            }
                        }
                    }
                    // Adding happens after the loop, so every other version's items are removed
                    // first, whatever the dictionary order. If several selected entries have the
                    // method, the last one found is used.
                    if (addinToEnable != null)
                    {
                        Type type = addinToEnable.GetType();
                        if (type.Name.CompareTo("CallbackHandler") == 0)
                        {
                            var method = type.GetMethod("AddOpenSaveMphMenuItem");
                            if (method != null)
                            {
                                method.Invoke(addinToEnable, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }


        /// <summary>
        /// Removes one open item and three save-as items, one for each document type. All four use
        /// the same localized description and the "mph" extension. Exceptions are logged and stop
        /// the remaining removals.
        /// </summary>
        internal static void RemoveOpenAndSaveMphFileMenu(int cookie)
        {
            try
            {
                var modelFile = "RENNETOR_Multiphysics_model_file".Localize() + " (*.mph)";
                SwApp.RemoveFileOpenItem2(cookie, "OpenOneWindowFileCallback", modelFile, "mph");
                SwApp.RemoveFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocNONE);
                SwApp.RemoveFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocPART);
                SwApp.RemoveFileSaveAsItem2(cookie, "SaveOneWindowFileCallback", modelFile, "mph", (int)swDocumentTypes_e.swDocASSEMBLY);
            }

            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }



        /// <summary>
        /// Returns the stored selection. If that name is not among the loaded registered add-ins,
        /// the last loaded one in dictionary enumeration order is stored and returned instead,
        /// which is not necessarily the highest version. When nothing is loaded, the stored value
        /// is returned unchanged.
        /// </summary>
        public static string GetSelectedVersion()
        {
            DebugMsgOutputer.writeToFile("Addin with addinName = " + _addinName + " inside GetSelectedVersion", LogLevel.Normal);
            string registeredAddin = RegistryHandler.GetVersionRegValue(SwApp);

            try
            {
                List<string> addinList = new List<string>();
                foreach (var pair in _versionDictionary)
                {
                    if (SwApp.GetAddInObject(pair.Value) != null)
                    {
                        addinList.Add(pair.Key);
                    }
                }

                // For example, if the stored selection is the 4.1 name but only 4.2 and 4.3 are
                // loaded, the later of those two in the dictionary replaces it.
                if (!addinList.Contains(registeredAddin) && addinList.Count > 0)
                {
                    RegistryHandler.SetVersionRegValue(SwApp, addinList[addinList.Count - 1]);
                    registeredAddin = addinList[addinList.Count - 1];
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            return registeredAddin;
        }

        /// <summary>
        /// First forces the 4.2 selection when the old 4.2 add-in is active. Then, under the
        /// in-process lock, it returns 3 when addinName equals the selected version and 1
        /// otherwise. An error inside the lock also gives 1. GetSelectedVersion may rewrite the
        /// stored selection as part of this call.
        /// </summary>
        public static int GetEnableStatus(string addinName)
        {

            try
            {
                if (IsOldNonCompatible42Active() &&
                    RegistryHandler.GetVersionRegValue(SwApp).CompareTo("LiveLink for RENNETOR (4.2)") != 0)
                {
                    using (var rennetorOneWindowSetEnableMutex = new Mutex(false, _rennetorOneWindowSetSelectionMutex_id))
                    {
                        rennetorOneWindowSetEnableMutex.WaitOne();
                        try
                        {
                            RegistryHandler.SetVersionRegValue(SwApp, "LiveLink for RENNETOR (4.2)");
                        }
                        finally
                        {
                            rennetorOneWindowSetEnableMutex.ReleaseMutex();
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            DebugMsgOutputer.writeToFile("Addin with addinName = " + addinName + " inside GetEnableStatus", LogLevel.Normal);
            lock (_rennetorOneWindowAddinEnableLocker)
            {
                DebugMsgOutputer.writeToFile("Addin with addinName = " + addinName + " inside lock in GetEnableStatus", LogLevel.Normal);
                try
                {
                    string selectedVersion = GetSelectedVersion();
                    if (selectedVersion.CompareTo(addinName) != 0)
                    {
                        // Evaluates to 1.
                        return Convert.ToInt32(0 + 1);
                    }

                    if (selectedVersion.CompareTo(addinName) == 0)
                    {
                        // Evaluates to 3.
                        return Convert.ToInt32(2 + 1);
                    }
                }
                catch (Exception ex)
                {
                    DebugMsgOutputer.writeExceptionToFile(ex);
                }
                DebugMsgOutputer.writeToFile("No condtional if statement match", LogLevel.Normal);
                return Convert.ToInt32(0 + 1);
            }
        }


        public static Version GetLatestRunningVersion()
        {
            Version latestVersion = new Version(0, 0, 0, 0);
            foreach (KeyValuePair<string, string> pair in _versionDictionary)
            {
                object addin = SwApp.GetAddInObject(pair.Value);
                if (addin != null)
                {
                    Version version = GetAssemblyFileVersion(addin.GetType());
                    Version pairVersion = new Version(version.Major, version.Minor, version.Build, 0);
                    if (pairVersion > latestVersion)
                    {
                        latestVersion = pairVersion;
                    }
                }
            }
            return latestVersion;
        }

        /// <summary>
        /// Drops the Revision in the same way, so the result compares directly with
        /// GetLatestRunningVersion. There is no fallback here, so an unparsable file version throws
        /// to the caller.
        /// </summary>
        public static Version GetCurrentClassVersion(object currentClass)
        {
            Version assemblyVersion =
                new Version(FileVersionInfo.GetVersionInfo(currentClass.GetType().Assembly.Location).FileVersion);
            return new Version(assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build, 0);
        }
        #endregion
    }
}
