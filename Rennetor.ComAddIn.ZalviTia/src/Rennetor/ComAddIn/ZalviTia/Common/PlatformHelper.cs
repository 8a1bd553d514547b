/*
 * Passes platform detection and the debug registry flag through from PlatformHelperBase unchanged.
 */
namespace Rennetor.ComAddIn.ZalviTia.Common {
    public static class PlatformHelper {

        public static Rennetor.ComAddIn.AddIn.CompiledPlatform getPlatform() {
            return Rennetor.ComAddIn.AddIn.PlatformHelperBase.getPlatform();
        }

        public static bool GetDebugRegistrySetting() {
            return Rennetor.ComAddIn.AddIn.PlatformHelperBase.GetDebugRegistrySetting();
        }   

    }
}
