using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.IO;

namespace Rennetor.Bidirectional.Base
{
    // The ServiceBehavior attribute is required if the concurrency mode is something other than .Single
    // or if instancing mode is something other than .PerSession
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class BidirectionalBase : IBidirectionalService
    {
        /// <summary>
        /// Takes the drive root from the system directory, e.g. "C:\Windows\System32" gives "C:\",
        /// so the folder is "C:\RennetorTemp" with no trailing separator. Where there is no system
        /// directory (Mono) the file system's root is taken.
        /// </summary>
        protected string debugFolder = Path.GetPathRoot(System.Environment.SystemDirectory.Length > 0 ? System.Environment.SystemDirectory : "/") + "RennetorTemp";
        protected string _lastError = string.Empty;

        public abstract int setEquations(int nEquations, string[] names, string[] values);
        public abstract List<string> exportModel2(string assocFileName);
        public abstract List<string> exportModel3(string cadIdsFile, int needAllBodies);   
        public abstract string getGeomUnit(int type);
        public abstract int openModel(string model);
        public abstract int saveModel(string filename);
        public abstract int close();
        public abstract void quit();
        public String getLastError()
        {
            return _lastError;
        }

        ServiceHost _bidirServiceHost;
        private const string baseTempFileName = "rennetor_cad_livelink_";

        /// <summary>
        /// Picks the next free counter by scanning the temp folder for names like
        /// "rennetor_cad_livelink_7.x_t" and using the highest plus one, so 3 and 7 give 8, and an
        /// empty scan gives 0. Both outputs share the counter and differ only in extension.
        /// </summary>
        public void GetTempFileName(string tempGeomFileExtension, out string tempGeomFileName, string tempTxtFileExtension, out string tempTxtFileName)
        {
            // The lookbehind and lookahead keep only the digits, so the match converts directly to
            // a number. The extension is inserted as regex text, so its dot matches any character.
            string regexpTempName = @"(?<=" + BidirectionalBase.baseTempFileName + @")\d+(?=" + tempGeomFileExtension + ")";
            string tmpdir = Path.GetTempPath();
            string newName = "0";

            List<int> nameCounters = new List<int>();
            DirectoryInfo dir = new DirectoryInfo(tmpdir);
            FileInfo[] Files = dir.GetFiles();
            foreach (FileInfo file in Files)
            {
                if (Regex.IsMatch(file.FullName, regexpTempName))
                {
                    // int.Parse throws if the digit run exceeds the int range.
                    nameCounters.Add(int.Parse(Regex.Match(file.FullName, regexpTempName).Value));
                }
            }
            if (nameCounters.Count > 0)
            {
                nameCounters.Sort();
                newName = (nameCounters[nameCounters.Count - 1] + 1).ToString();
            }

            tempGeomFileName = String.Format("{0}{1}{2}{3}", tmpdir, BidirectionalBase.baseTempFileName, newName, tempGeomFileExtension);
            tempTxtFileName = String.Format("{0}{1}{2}{3}", tmpdir, BidirectionalBase.baseTempFileName, newName, tempTxtFileExtension);            
        }

        /// <summary>
        /// Copies only when the debug folder already exists, skipping files that are gone and
        /// overwriting earlier copies.
        /// </summary>
        protected void CopyToDebugDir(List<string> filesToCopy)
        {
            if (Directory.Exists(debugFolder))
            {
                foreach (string file in filesToCopy)
                {
                    if (File.Exists(file))
                        File.Copy(file, string.Format("{0}{1}", debugFolder, file.Substring(file.LastIndexOf("\\"))), true);
                }
            }
        }

        public void StartBidirectionalService(string baseAddress, string endpointRelAddress, bool exposeMetadata)
        {
            // Hosting this instance requires the Single instancing mode set in the ServiceBehavior
            // attribute.
            _bidirServiceHost = new ServiceHost(this, new Uri(baseAddress));
            try
            {
                if (exposeMetadata == true)
                {
                    // to expose the metadata from the service itself
                    ServiceMetadataBehavior smb = _bidirServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                    if (smb == null)
                    {
                        smb = new ServiceMetadataBehavior();
                    }
                    // Metadata is offered only through the named-pipe "mex" endpoint below, not
                    // over HTTP.
                    smb.HttpGetEnabled = false;
                    SetPolicyVersion(smb);
                    _bidirServiceHost.Description.Behaviors.Add(smb);
                    _bidirServiceHost.AddServiceEndpoint(ServiceMetadataBehavior.MexContractName, MetadataExchangeBindings.CreateMexNamedPipeBinding(), "mex");
                }

                NetNamedPipeBinding nnpb = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                // The 45-minute timeouts allow long CAD operations such as exports to finish
                // before the channel is dropped.
                nnpb.ReceiveTimeout = new TimeSpan(0, 45, 0);
                nnpb.SendTimeout = new TimeSpan(0, 45, 0);

                _bidirServiceHost.AddServiceEndpoint(typeof(IBidirectionalService), nnpb, endpointRelAddress);                                
                _bidirServiceHost.Open();
            }
            catch (Exception e)
            {
                // A failed Open, typically because another instance already owns the pipe address,
                // is reported to the user instead of thrown, so the plugin keeps loading without
                // the service.
                _bidirServiceHost.Abort();
                System.Windows.Forms.MessageBox.Show(e.Message + "Rennetor will NOT be able to run the LiveLink with this instance of the CAD-program. This is probably because an instance of the same CAD-program is already running");
            }
        }                

        // Kept apart so that a runtime without MetadataExporter.PolicyVersion (Mono) fails only
        // here, inside the caller's try, and not when StartBidirectionalService is compiled.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetPolicyVersion(ServiceMetadataBehavior smb)
        {
            smb.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
        }

        public void CloseServiceHost()
        {
            // Throws if StartBidirectionalService was never called, because the host is still
            // null.
            _bidirServiceHost.Close();
        }

        public string getDebugFolder()
        {
            return this.debugFolder;
        }        
    }
}
