/*
 * Sends save and external-save-data commands to Java through BridgeCommands.CallJava. The save
 * methods always address the desktop tag "desktop1" and return Java's reply unchanged.
 * SetExternalSaveDataFolder stores a desktop tag and a folder name in static fields that
 * ResetSaveData and SetSaveData read, so it must be called first; until then both throw. Both data
 * methods report true only when Java answers "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;


namespace Rennetor.ComAddIn.AddIn
{
    public class MphDoc
    {
        public static string Save()
        {
            BridgeCommands.CallJavaCmds commandId 
                = BridgeCommands.CallJavaCmds.SAVEMPHCMD;
            string[] arguments = new string[2] { "desktop1", "save" };
            return BridgeCommands.CallJava(commandId, arguments);
        }

        public static string SaveAs(string mphFilePath)
        {
            BridgeCommands.CallJavaCmds commandId 
                = BridgeCommands.CallJavaCmds.SAVEMPHCMD;
            string[] arguments = new string[3] { "desktop1", "save", mphFilePath };
            return BridgeCommands.CallJava(commandId, arguments);
        }

        /// <summary>
        /// The flag travels as "true" or "false", because bool.ToString yields "True" or "False"
        /// and the result is lowered.
        /// </summary>
        public static string SaveAs(bool promptUserForStorage)
        {
            BridgeCommands.CallJavaCmds commandId 
                = BridgeCommands.CallJavaCmds.SAVEMPHCMD;
            string[] arguments = new string[3] { 
                "desktop1", 
                "saveas", 
                promptUserForStorage.ToString().ToLower() 
            };
            return BridgeCommands.CallJava(commandId, arguments);
        }

        /// <summary>
        /// Same as the two-argument form for the add-in's desktop, "desktop1".
        /// </summary>
        public static void SetExternalSaveDataFolder(string externalSaveDataFolderName)
        {
            SetExternalSaveDataFolder("desktop1", externalSaveDataFolderName);
        }

        /// <summary>
        /// Overwrites shared static state, so later ResetSaveData or SetSaveData calls from any
        /// caller use the last values set here.
        /// </summary>
        public static void SetExternalSaveDataFolder(
            string desktopTag, 
            string externalSaveDataFolderName)
        {
            _saveDataFolderName = externalSaveDataFolderName;
            _desktopTag = desktopTag;
        }

        public static bool ResetSaveData()
        {
            // An empty folder name returns false without calling Java, while a null name or null
            // tag throws.
            if (_saveDataFolderName != null && _desktopTag != null)
            {
                if (_saveDataFolderName.Length > 0)
                {
                    string[] arguments = new string[2] { _desktopTag, _saveDataFolderName };
                    string r = BridgeCommands.CallJava(
                        BridgeCommands.CallJavaCmds.RESETSAVEDATA, 
                        arguments);
                    // The reply is trimmed and lowered before comparing, so " Success\r\n" counts
                    // as success; a null reply throws.
                    if (r.ToLower().Trim().CompareTo("success") == 0)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new Exception(
                    "Can't set external save data for mph when the external save data folder name isn't set.");
            }
        }

        public static bool SetSaveData(List<FileInfo> saveData)
        {
            if (_saveDataFolderName != null && _desktopTag != null)
            {
                // An empty file list returns false without calling Java, and a null list throws.
                if (saveData.Count > 0 && _saveDataFolderName.Length > 0)
                {
                    // The argument layout is tag, folder, then one full path per file. For
                    // example, two files give an array of four, with the paths at indexes 2 and 3.
                    string[] arguments = new string[saveData.Count + 2];
                    arguments[0] = _desktopTag;
                    arguments[1] = _saveDataFolderName;
                    string[] fileNames = saveData.ConvertAll(FileInfoToString).ToArray();
                    System.Array.Copy(fileNames, 0, arguments, 2, fileNames.Length);
                    string r = BridgeCommands.CallJava(
                        BridgeCommands.CallJavaCmds.ADDSAVEDATA, 
                        arguments);
                    if (r.ToLower().Trim().CompareTo("success") == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                throw new Exception(
                    "Can't set external save data for mph when the external save data folder name isn't set.");
            }
        }

        /// <summary>
        /// Used by List.ConvertAll in SetSaveData to turn each FileInfo into its absolute path.
        /// </summary>
        public static string FileInfoToString(FileInfo fi)
        {
            return fi.FullName;
        }

        private static string _saveDataFolderName;
        private static string _desktopTag;
    }
}
