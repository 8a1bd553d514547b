/*
 * Keeps four save-option flags in step between the singleton zalvitia.ModelSession, the SettingsRW
 * store and the named preferences set through PreferenceHandlerBase. Stored settings are loaded
 * into the session, a single changed preference updates one session flag, and the session's values
 * are written back both as preferences and to the store. The session instance is the shared state
 * every method reads or writes. Each method catches exceptions inside its try block, so an error
 * midway leaves the flags set before it applied and skips the rest.
 */
using System;

using Rennetor.ComAddIn.AddIn;
using Rennetor.ComAddIn.ZalviTia.Common;

using Rennetor.Bidirectional.Base;
using Rennetor.ComAddIn.ZalviTia;
using Settings55;

namespace Rennetor.ComAddIn.ZalviTia
{
    /// <summary>
    /// Has only static members, so callers use it without an instance; the preference names in its
    /// switch and in its SetPreference calls are the same four strings.
    /// </summary>
    class PreferenceHandler : PreferenceHandlerBase
    {
        /// <summary>
        /// func that handles updates to save option preferences
        /// </summary>
        /// <param name="preference">Name of the preference parameter</param>
        /// <param name="preferenceValue">Value of the preference parameter</param>
        public static void PreferenceChanged(String preference, String preferenceValue)
        {
            try
            {
                // A preference name that matches no case falls through the switch and changes
                // nothing.
                switch (preference)
                {
                    case "save.swfile.saveswfile":
                        // Only the exact, case-sensitive string "off" clears the flag; any other
                        // value, including null or an empty string, sets it to true.
                        if (preferenceValue == "off")
                        {
                            zalvitia.ModelSession.Instance.SaveSolidWorksFile = false;
                        }
                        else
                        {
                            zalvitia.ModelSession.Instance.SaveSolidWorksFile = true;
                        }
                        break;

                    case "save.swfile.savemphpath":
                        if (preferenceValue == "off")
                        {
                            zalvitia.ModelSession.Instance.SaveReferenceIntoSolidWorksFile = false;
                        }
                        else
                        {
                            zalvitia.ModelSession.Instance.SaveReferenceIntoSolidWorksFile = true;
                        }
                        break;

                    case "save.mphfile.embedswfile":
                        if (preferenceValue == "off")
                        {
                            zalvitia.ModelSession.Instance.SaveSolidWorksFileIntoMph = false;
                        }
                        else
                        {
                            zalvitia.ModelSession.Instance.SaveSolidWorksFileIntoMph = true;
                        }
                        break;

                    case "save.optionsdialog.showwhensave":
                        if (preferenceValue == "off")
                        {
                            zalvitia.ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = false;
                        }
                        else
                        {
                            zalvitia.ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged at INFO level and swallowed, so the caller never learns
                // that the update failed.
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.INFO);
            }
        }

        internal static void SyncSaveOptionsSettingToCurrentModelSession()
        {
            DebugMsgOutputer.writeToFile("Inside SyncSaveOptionsSettingToCurrentModelSession", LogLevel.INFO);
            try
            {
                // Each property pairs with one store field, the same pairing
                // StoreSaveOptionsSettings uses, so storing and then loading gives every flag back
                // its own value.
                zalvitia.ModelSession.Instance.SaveSolidWorksFile = SettingsRW.SaveSWFile;
                zalvitia.ModelSession.Instance.SaveReferenceIntoSolidWorksFile = SettingsRW.EmbedPathInSWFile;
                zalvitia.ModelSession.Instance.SaveSolidWorksFileIntoMph = SettingsRW.EmbedSWFileInMph;
                zalvitia.ModelSession.Instance.ShowSaveOptionsDialogWhenSaving = SettingsRW.ShowSaveOptionsDialog;
            }
            catch (Exception)
            {
            }
        }

        internal static void SyncCurrentModelSessionSaveOptionsToPreferences()
        {
            DebugMsgOutputer.writeToFile("Inside SyncCurrentModelSessionSaveOptionsToPreferences", LogLevel.INFO);
            try
            {
                // When saving the SolidWorks file is off, savemphpath is first written False here,
                // but the block below writes it again from SaveReferenceIntoSolidWorksFile;
                // because that write comes later, its value is the one left in place.
                if (zalvitia.ModelSession.Instance.SaveSolidWorksFile)
                {
                    // Values are passed as the strings "True" and "False" with the type name
                    // "BooleanProp".
                    PreferenceHandlerBase.SetPreference("save.swfile.saveswfile", "BooleanProp", "True");
                }
                else
                {
                    PreferenceHandlerBase.SetPreference("save.swfile.savemphpath", "BooleanProp", "False");
                    PreferenceHandlerBase.SetPreference("save.swfile.saveswfile", "BooleanProp", "False");
                }

                if (zalvitia.ModelSession.Instance.SaveReferenceIntoSolidWorksFile)
                {
                    PreferenceHandlerBase.SetPreference("save.swfile.savemphpath", "BooleanProp", "True");
                }
                else
                {
                    PreferenceHandlerBase.SetPreference("save.swfile.savemphpath", "BooleanProp", "False");
                }

                if (zalvitia.ModelSession.Instance.SaveSolidWorksFileIntoMph)
                {
                    PreferenceHandlerBase.SetPreference("save.mphfile.embedswfile", "BooleanProp", "True");
                }
                else
                {
                    PreferenceHandlerBase.SetPreference("save.mphfile.embedswfile", "BooleanProp", "False");
                }

                if (zalvitia.ModelSession.Instance.ShowSaveOptionsDialogWhenSaving)
                {
                    PreferenceHandlerBase.SetPreference("save.optionsdialog.showwhensave", "BooleanProp", "True");
                }
                else
                {
                    PreferenceHandlerBase.SetPreference("save.optionsdialog.showwhensave", "BooleanProp", "False");
                }

            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.INFO);
            }
            // This line is outside the try, so it is written even after an exception has been
            // logged.
            DebugMsgOutputer.writeToFile("Leaving SyncCurrentModelSessionSaveOptionsToPreferences", LogLevel.INFO);
        }

        internal static void StoreSaveOptionsSettings()
        {
            // The session is read before the try block, so an exception from these reads reaches
            // the caller unlogged.
            bool saveSwFile = zalvitia.ModelSession.Instance.SaveSolidWorksFile;
            bool embedSwFile = zalvitia.ModelSession.Instance.SaveReferenceIntoSolidWorksFile;
            // The local names are crossed with their sources: embedSwFile holds the reference flag
            // and embedSwPath holds the embed-into-Mph flag, and each is written to the store
            // field it is loaded from.
            bool embedSwPath = zalvitia.ModelSession.Instance.SaveSolidWorksFileIntoMph;
            bool showSaveOps = zalvitia.ModelSession.Instance.ShowSaveOptionsDialogWhenSaving;

            DebugMsgOutputer.writeToFile("Inside StoreSaveOptionsSettings", LogLevel.INFO);
            try
            {
                SettingsRW.SaveSWFile = saveSwFile;
                SettingsRW.EmbedPathInSWFile = embedSwFile;
                SettingsRW.EmbedSWFileInMph = embedSwPath;
                SettingsRW.ShowSaveOptionsDialog = showSaveOps;
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex, LogLevel.INFO);
            }
        }
    }
}
