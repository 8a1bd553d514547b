/*
 * Stores and reads per-user add-in state in the registry and looks up SolidWorks add-in
 * registrations. Under HKCU SOFTWARE\Rennetor\LLSW it keeps one VERSION<major> value per
 * SolidWorks major revision naming the chosen add-in, an OWSTARTED value holding a process id and
 * start time, a LASTUSEDVERSION string, and a Started subkey whose value names are add-in
 * versions. Registration lookups scan HKLM SOFTWARE\SolidWorks\Addins for a matching Title, then
 * follow that subkey's GUID into HKCR CLSID to find the assembly file and read its file version.
 * Several HKCU getters create the Rennetor and LLSW keys when they are missing, so even a read can
 * leave an empty key tree behind. Both VERSION setters end by asking VersionHandler to rebuild its
 * open/save menu entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SolidWorks.Interop.sldworks;
using Microsoft.Win32;
using Rennetor.LiveLink.Shared;
using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.AddIn.AddInHandler;
using Rennetor.ComAddIn.ZalviTia.Common;
using RENNETOR.Application.LiveLinkSettings;
using Rennetor.ComAddIn.Workspace;
using Communication;

namespace zalvitia
{
    /// <summary>
    /// Keeps per-user state under HKCU SOFTWARE\Rennetor\LLSW and reads add-in registrations from
    /// HKLM and HKCR. Every public method catches and logs its own exceptions, so callers never see
    /// a registry failure directly.
    /// </summary>
    public class RegistryHandler
    {
        /// <summary>
        /// Reports whether an add-in has been chosen for the running SolidWorks major revision. It
        /// checks the parent keys read-only and creates nothing, unlike the getters further down.
        /// </summary>
        public static bool VersionRegKeyExist(SolidWorks.Interop.sldworks.ISldWorks iSwApp)
        {
            try
            {
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") == null)
                    return false;

                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW");
                if (setVarRegKey == null)
                    return false;

                // The value name is "VERSION" plus the text before the first dot of the revision
                // string, so a revision of "27.3.0" looks up "VERSION27". Only the presence of the
                // value is tested, not its content.
                if (setVarRegKey.GetValue("VERSION" + (iSwApp.RevisionNumber().Split(new char[] { '.' }))[0]) == null)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
            // Reached only after an exception has been logged, so a registry or interop failure
            // makes the method report true.
            return true;
        }
 

        /// <summary>
        /// Finds the add-in whose HKLM registration Title equals addinName and returns the file
        /// version of its registered assembly, or null if none matches or any step fails.
        /// </summary>
        public static Version GetRegisteredVersion(string addinName)
        {
            try
            {
                // Opened read-only. Each subkey name under Addins is the add-in's COM GUID, and
                // that same name is reused below as the CLSID key.
                RegistryKey addInSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SolidWorks\\Addins", false);
                if (addInSubKey != null)
                {
                    string[] addinguids = addInSubKey.GetSubKeyNames();
                    foreach (string addinguid in addinguids)
                    {
                        RegistryKey subkey = addInSubKey.OpenSubKey(addinguid, false);
                        if (subkey != null)
                        {
                            object val = subkey.GetValue("Title");
                            // CompareTo gives 0 only for an exact culture-aware match. A Title
                            // that is not a string makes the "as" cast yield null, which throws
                            // here and ends the whole scan through the catch block.
                            if ((val != null) && ((val as string).CompareTo(addinName) == 0))
                            {
                                // we have found the registry key belonging to the right addin
                                RegistryKey keyclsid = Registry.ClassesRoot.OpenSubKey("CLSID\\" + addinguid + "\\InprocServer32", false);
                                if (keyclsid != null)
                                {
                                    object val2 = keyclsid.GetValue("CodeBase");
                                    if (val2 != null)
                                    {
                                        // A CodeBase that is not a valid absolute URI throws here
                                        // and the method returns null. A URI that is not a file is
                                        // skipped and the scan moves on to the next GUID.
                                        Uri uri = new Uri(val2 as string);
                                        if (uri.IsFile)
                                        {
                                            // The first matching registration with a file CodeBase
                                            // wins. A missing or badly formed FileVersion string
                                            // makes the Version constructor throw, which is
                                            // logged, and null is returned.
                                            return new Version(FileVersionInfo.GetVersionInfo(uri.LocalPath).FileVersion);
                                        }
                                    }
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

            // Null here means nothing was found or an exception was logged, and callers such as
            // AddAddinToStarted have to handle that.
            return null;
        }

        /// <summary>
        /// Maps each registered add-in title starting with "LiveLink for RENNETOR" to its
        /// upper-cased registration GUID.
        /// </summary>
        public static Dictionary<string,string> GetRegisteredRennetorAddins()
        {
            // Created before the try, so the caller always gets a dictionary, possibly empty or
            // only partly filled.
            var retdict = new Dictionary<string,string>();

            try
            {
                RegistryKey addInSubKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\SolidWorks\\Addins", false);
                if (addInSubKey != null)
                {
                    string[] addinguids = addInSubKey.GetSubKeyNames();
                    foreach (string addinguid in addinguids)
                    {
                        RegistryKey subkey = addInSubKey.OpenSubKey(addinguid, false);
                        if (subkey != null)
                        {
                            object val = subkey.GetValue("Title");
                            if (val != null)
                            {
                                var name = val as string;
                                // StartsWith with a string argument is culture-sensitive and
                                // case-sensitive, so titles that differ only in case are not
                                // matched.
                                if (name.StartsWith("LiveLink for RENNETOR"))
                                {
                                    // Two registrations with the same Title make Add throw. The
                                    // catch then returns only the entries added before the
                                    // duplicate, and later GUIDs are not scanned.
                                    retdict.Add(name, addinguid.ToUpper());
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

            return retdict;
        }
        /// <summary>
        /// Records that the registered version of addinName has run by adding a value named after
        /// that version under LLSW\Started, which GetPreviouslyRunnedVersions reads back.
        /// </summary>
        public static void AddAddinToStarted(string addinName)
        {
            // Looked up before the try. If no version is found, ver is null and ver.ToString()
            // below throws inside the try, so the exception is logged and nothing is written.
            var ver = GetRegisteredVersion(addinName);

            try
            {
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW") != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }

                // Opened writable because SetValue needs write access. CreateSubKey in the
                // fallback also returns a writable key.
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW\\Started", true);

                bool setVarRegKeyOKExist = false;
                if (setVarRegKey != null)
                {
                    setVarRegKeyOKExist = true;
                }
                if (!setVarRegKeyOKExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW\\Started");
                }
                if (setVarRegKey != null)
                    setVarRegKey.SetValue(ver.ToString(), "");
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Parses every value name under LLSW\Started, as written by AddAddinToStarted, into a
        /// Version. Missing keys are created on the way, so the first call returns an empty list.
        /// </summary>
        public static List<Version> GetPreviouslyRunnedVersions()
        {
            var retlist = new List<Version>();

            try
            {
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW") != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }

                // Opened read-only, since only the value names are read.
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW\\Started");

                bool setVarRegKeyOKExist = false;
                if (setVarRegKey != null)
                {
                    setVarRegKeyOKExist = true;
                }
                if (!setVarRegKeyOKExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW\\Started");
                }

                foreach (string vername in setVarRegKey.GetValueNames())
                {
                    // A value name that is not in dotted version form makes the Version
                    // constructor throw. The catch then returns only the versions parsed so far.
                    retlist.Add(new Version(vername));
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            return retlist;
        }

        /// <summary>
        /// Stores addinName as the add-in chosen for the running SolidWorks major revision, under
        /// the same VERSION&lt;major&gt; name that VersionRegKeyExist and GetVersionRegValue read.
        /// </summary>
        public static void SetVersionRegValue(SolidWorks.Interop.sldworks.ISldWorks iSwApp, string addinName)
        {
            try
            {
                DebugMsgOutputer.writeToFile("SetVersionRegValue(" + addinName + ") called");

                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                // Opened writable so SetValue below works. If LLSW is missing, CreateSubKey
                // creates it and returns a writable key.
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW", true);

                if (setVarRegKey == null)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }

                if (setVarRegKey != null)
                {
                    // The major revision is derived as in VersionRegKeyExist: "27.3.0" gives
                    // "VERSION27". An existing value under that name is overwritten.
                    setVarRegKey.SetValue("VERSION" + (iSwApp.RevisionNumber().Split(new char[] { '.' }))[0], addinName);
                    // Reads the value straight back so the log shows what the registry now holds.
                    DebugMsgOutputer.writeToFile("llswRegKey.GetValue(\"VERSION\") is now " + setVarRegKey.GetValue("VERSION" + (iSwApp.RevisionNumber().Split(new char[] { '.' }))[0]));
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            //update open save dialog menu structure
            VersionHandler.UpdateAddinsOpenSaveMphMenuItem();
        }

        /// <summary>
        /// Same as the overload above, but the caller passes the major revision text directly, so
        /// "27" is stored as "VERSION27" with no SolidWorks instance needed.
        /// </summary>
        public static void SetVersionRegValue(string addinName, string majorSwRevisionNumber)
        {
            try
            {
                DebugMsgOutputer.writeToFile("SetVersionRegValue(" + addinName + ") called");

                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW", true);

                if (setVarRegKey == null)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }

                if (setVarRegKey != null)
                {
                    // The given string is appended unchanged. Passing a full revision such as
                    // "27.3.0" would create "VERSION27.3.0", which the ISldWorks-based readers
                    // never look up.
                    setVarRegKey.SetValue("VERSION" + majorSwRevisionNumber, addinName);
                    DebugMsgOutputer.writeToFile("llswRegKey.GetValue(\"VERSION\") is now " + setVarRegKey.GetValue("VERSION" + majorSwRevisionNumber));
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            //update open save dialog menu structure
            VersionHandler.UpdateAddinsOpenSaveMphMenuItem();
        }

        /// <summary>
        /// Returns the add-in name stored for the running SolidWorks major revision, or "" if none
        /// is stored or reading fails.
        /// </summary>
        public static string GetVersionRegValue(SolidWorks.Interop.sldworks.ISldWorks iSwApp)
        {
            string ver="";
            try
            {
                // These steps create HKCU SOFTWARE\Rennetor and LLSW if they are absent, so this
                // read can leave empty keys behind.
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW");
                if (setVarRegKey != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }
                object regVal = null;
                if (setVarRegKey != null)
                    regVal = setVarRegKey.GetValue("VERSION" + (iSwApp.RevisionNumber().Split(new char[] { '.' }))[0]);
                if (regVal != null)
                {
                    // A value stored with a non-string registry type makes this cast throw. The
                    // exception is logged and "" is returned.
                    ver = (string)regVal;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            return ver;
        }

        /// <summary>
        /// Counterpart of the string-based SetVersionRegValue. majorRevisionNumber must be the same
        /// text that was used when writing, for example "27".
        /// </summary>
        public static string GetVersionRegValue(string majorRevisionNumber)
        {
            string ver = "";
            try
            {
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW");
                if (setVarRegKey != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }
                object regVal = null;
                if (setVarRegKey != null)
                    regVal = setVarRegKey.GetValue("VERSION" + majorRevisionNumber);
                if (regVal != null)
                {
                    ver = (string)regVal;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            return ver;
        }
        /// <summary>
        /// Writes OWSTARTED as "&lt;process id&gt;;&lt;process start time as a Windows file
        /// time&gt;" for the current process, or "0;0" when reset is true.
        /// </summary>
        public static void SetOwStartedRegValue(bool reset=false)
        {
            try
            {
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                // Opened writable because SetValue needs write access.
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW", true);
                if (setVarRegKey != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }

                if (setVarRegKey != null)
                {
                    // The start time is converted with ToFileTime, a count of 100-nanosecond
                    // intervals since 1601 UTC in decimal. Together with the id, it tells this
                    // process apart from a later one that is given the same process id.
                    if (!reset)
                        setVarRegKey.SetValue("OWSTARTED",Process.GetCurrentProcess().Id.ToString()+";"+Process.GetCurrentProcess().StartTime.ToFileTime().ToString());
                    else
                        setVarRegKey.SetValue("OWSTARTED","0;0");
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        /// <summary>
        /// Returns the OWSTARTED string written by SetOwStartedRegValue. The caller has to split it
        /// on ';' itself.
        /// </summary>
        public static string GetOwStartedRegValue()
        {
            // The default matches the reset value, so a missing value, a missing key and a logged
            // failure all look the same as an explicit reset.
            string ret = "0;0";
            try
            {
                bool rennetorCurrentUserRegKeyExist = false;
                if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor") != null)
                {
                    rennetorCurrentUserRegKeyExist = true;
                }
                var key3 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\RennetorTest");
                if (!rennetorCurrentUserRegKeyExist)
                {
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor");
                }

                bool setVarRegKeyExist = false;
                // Opened read-only. Like the other getters, it creates LLSW if it does not exist
                // yet.
                RegistryKey setVarRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Rennetor\\LLSW");
                if (setVarRegKey != null)
                {
                    setVarRegKeyExist = true;
                }
                if (!setVarRegKeyExist)
                {
                    setVarRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\Rennetor\\LLSW");
                }
                object regVal = null;
                if (setVarRegKey != null)
                    regVal = setVarRegKey.GetValue("OWSTARTED");
                if (regVal != null)
                {
                    ret = (string)regVal;
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

            return ret;
        }

        /// <summary>
        /// Returns the LASTUSEDVERSION string, or "" if the LLSW key or the value is missing.
        /// Unlike the other getters, it never creates keys.
        /// </summary>
        public static string GetLastUsedSolidWorksRegistrySetting()
        {
            string ret = "";
            try
            {
                string settingsPath = "SOFTWARE\\Rennetor\\LLSW";
                // The using block disposes the key handle even when the early return below is
                // taken.
                using (RegistryKey llswSubKey = Registry.CurrentUser.OpenSubKey(settingsPath))
                {

                    if (llswSubKey != null) 
                    {
                        ret = (string)llswSubKey.GetValue("LASTUSEDVERSION");
                        // GetValue returns null for a missing value. That null would otherwise be
                        // returned as is, because ret was overwritten by the cast above.
                        if (ret == null) return "";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }

        return ret;
        }

        /// <summary>
        /// Stores version as LASTUSEDVERSION under LLSW without checking its format.
        /// </summary>
        public static void SetLastUsedSolidWorksRegistrySetting(string version)
        {
            try
            {
                string settingPath = "SOFTWARE\\Rennetor\\LLSW";
                // CreateSubKey opens the key writable or creates it along with any missing parent
                // keys, so no separate existence checks are needed here.
                using (RegistryKey llswSubKey = Registry.CurrentUser.CreateSubKey(settingPath))
                {
                    if (llswSubKey != null)
                        llswSubKey.SetValue("LASTUSEDVERSION", version);
                }
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

	}
}
