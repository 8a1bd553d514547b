/*
 * Loads and unloads a companion add-in DLL in SolidWorks and hands out that add-in's automation
 * interface. The DLL is expected in the same folder as the executing assembly.
 * GetAutomationInterface looks up the add-in object by a fixed ID, loading the DLL and retrying
 * the lookup if nothing is found. It then initializes the interface with the bidirectional
 * interface and resource handler from the constructor and caches it.
 */
using System.IO;
using System.Reflection;
using Rennetor.LiveLink.SOLIDWORKS.Shared;
using Rennetor.LiveLink.Core;
using Rennetor.ComAddIn.ZalviTia;
using SolidWorks.Interop.sldworks;
using RENNETOR.Interface.AppLaunching;

namespace zalvitia
{
    public class OneWindowHandling
    {
        readonly ISldWorks _SwApp;

        /// <summary>
        /// Stays null until GetAutomationInterface first runs, then holds the cached interface.
        /// </summary>
        IOneWindowAutomation _OneWindowAutomation;
        readonly IBidirectionalInterface _BidirectionalInterface;
        readonly IResourceHandler _ResourceHandler;

        public OneWindowHandling(ISldWorks swApp, BidirectionalInterface bidirectionalInterface, ResourceHandler resourceHandler)
        {
            _ResourceHandler = resourceHandler;
            _BidirectionalInterface = bidirectionalInterface;
            _SwApp = swApp;
        }

        public void LoadOneWindowAddin(ISldWorks swApp)
        {
            // The path comes from this assembly's location, so the DLL must sit beside it;
            // UnloadOneWindowAddin builds the same path.
            string localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string onewindowpath = Path.Combine(localPath, "Rennetor.LiveLink.SOLIDWORKS.OneWindow.dll");
            swApp.LoadAddIn((onewindowpath));
        }
        public void UnloadOneWindowAddin(ISldWorks swApp)
        {
            string localPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string onewindowpath = Path.Combine(localPath, "Rennetor.LiveLink.SOLIDWORKS.OneWindow.dll");
            swApp.UnloadAddIn((onewindowpath));
        }
        public IOneWindowAutomation GetAutomationInterface()
        {
            // Initialize runs only when the cache is empty, so later calls return the same
            // interface without initializing it again.
            if (_OneWindowAutomation == null)
            {
                dynamic activeApp = _SwApp.GetAddInObject("{29055068-5A94-4E52-BD02-E1DE21C004BE}");

                if (activeApp == null)
                {
                    // Loads into the SolidWorks instance from the constructor, so the load and the
                    // retried lookup target the same application.
                    LoadOneWindowAddin(_SwApp);
                    activeApp = _SwApp.GetAddInObject("{29055068-5A94-4E52-BD02-E1DE21C004BE}");
                }

                _OneWindowAutomation = activeApp.GetAutomationInterface() as IOneWindowAutomation;
                _OneWindowAutomation.Initialize(_BidirectionalInterface, _ResourceHandler);

            }
            return _OneWindowAutomation;
        }
    }
}
