using Microsoft.Win32;

namespace Settings55
{
    /// <summary>
    /// User settings of the add-in, kept under HKCU\SOFTWARE\Rennetor\LLSW\Settings (a value "1" or "0" each).
    /// </summary>
    public static class SettingsRW
    {
        private const string SettingsKey = "SOFTWARE\\Rennetor\\LLSW\\Settings";

        private static bool Read(string name, bool defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                string value = key == null ? null : key.GetValue(name) as string;
                return value == null ? defaultValue : value == "1";
            }
        }

        private static void Write(string name, bool value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue(name, value ? "1" : "0");
            }
        }

        /// <summary>Ask for a server to connect to when the add-in starts.</summary>
        public static bool SelectServerAtStartup { get { return Read("SelectServerAtStartup", false); } set { Write("SelectServerAtStartup", value); } }

        /// <summary>Store the parameter transfer list in the SolidWorks file.</summary>
        public static bool SaveParameterListInSWFile { get { return Read("SaveParameterListInSWFile", true); } set { Write("SaveParameterListInSWFile", value); } }

        /// <summary>Store the material-selections switch in the SolidWorks file.</summary>
        public static bool SaveMaterialStatusInSWFile { get { return Read("SaveMaterialStatusInSWFile", true); } set { Write("SaveMaterialStatusInSWFile", value); } }

        /// <summary>Create a selection per material when the geometry is transferred.</summary>
        public static bool GenerateMaterialSelections { get { return Read("GenerateMaterialSelections", false); } set { Write("GenerateMaterialSelections", value); } }

        /// <summary>Send the named selections with the geometry.</summary>
        public static bool TransferSelectionsToRENNETOR { get { return Read("TransferSelectionsToRENNETOR", true); } set { Write("TransferSelectionsToRENNETOR", value); } }

        /// <summary>Save the SolidWorks file when the model is saved.</summary>
        public static bool SaveSWFile { get { return Read("SaveSWFile", true); } set { Write("SaveSWFile", value); } }

        /// <summary>Store the path of the .mph file in the SolidWorks file.</summary>
        public static bool EmbedPathInSWFile { get { return Read("EmbedPathInSWFile", true); } set { Write("EmbedPathInSWFile", value); } }

        /// <summary>Store the SolidWorks file inside the .mph file.</summary>
        public static bool EmbedSWFileInMph { get { return Read("EmbedSWFileInMph", true); } set { Write("EmbedSWFileInMph", value); } }

        /// <summary>Show the save-options dialog whenever the model is saved.</summary>
        public static bool ShowSaveOptionsDialog { get { return Read("ShowSaveOptionsDialog", true); } set { Write("ShowSaveOptionsDialog", value); } }
    }
}
