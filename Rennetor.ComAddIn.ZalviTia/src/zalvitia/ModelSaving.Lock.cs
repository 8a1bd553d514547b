using System;
using System.IO;

using SolidWorks.Interop.sldworks;

namespace zalvitia
{
    public partial class ModelSaving
    {
        /// <summary>
        /// The lock file this session wrote (&lt;mph&gt;.lock, holding the user name), or null.
        /// </summary>
        private string _heldLockFile;

        private bool _rennetorModelDocEventsAttached;

        public ModelSaving()
        {
            CleanUpFileLock = ReleaseHeldLock;
            AcquireLock = WriteLock;
        }

        /// <summary>
        /// Removes the lock this session holds, so saving over its own model is not blocked.
        /// </summary>
        public Action CleanUpFileLock { get; set; }

        /// <summary>
        /// Locks the saved model (file name without folder; the folder is the model's) for this user.
        /// </summary>
        public Action<string> AcquireLock { get; set; }

        private void ReleaseHeldLock()
        {
            if (_heldLockFile != null && File.Exists(_heldLockFile) && File.ReadAllText(_heldLockFile).Trim() == Environment.UserName)
            {
                File.Delete(_heldLockFile);
            }
            _heldLockFile = null;
        }

        private void WriteLock(string mphFileName)
        {
            string folder = Path.GetDirectoryName(ModelSession.Instance.MphFilePath ?? "");
            string lockFile = Path.Combine(folder ?? "", mphFileName + ".lock");
            if (_heldLockFile != null && _heldLockFile != lockFile)
            {
                ReleaseHeldLock();
            }
            File.WriteAllText(lockFile, Environment.UserName);
            _heldLockFile = lockFile;
        }

        /// <summary>
        /// Saving the RENNETOR model document in SolidWorks saves the model; off while the add-in
        /// saves that document itself.
        /// </summary>
        private void SetRennetorModelDocEvents(bool attach)
        {
            ModelDoc2 rennetorModelDoc = ModelSession.Instance.RennetorModelDoc;
            if (attach == _rennetorModelDocEventsAttached || rennetorModelDoc == null)
            {
                return;
            }
            var partDoc = rennetorModelDoc as PartDoc;
            var assemblyDoc = rennetorModelDoc as AssemblyDoc;
            if (attach)
            {
                if (partDoc != null)
                {
                    partDoc.FileSaveNotify += SwAddin_FileSaveNotify;
                    partDoc.FileSaveAsNotify2 += SwAddin_FileSaveAsNotify2;
                }
                if (assemblyDoc != null)
                {
                    assemblyDoc.FileSaveNotify += SwAddin_FileSaveNotify;
                    assemblyDoc.FileSaveAsNotify2 += SwAddin_FileSaveAsNotify2;
                }
            }
            else
            {
                if (partDoc != null)
                {
                    partDoc.FileSaveNotify -= SwAddin_FileSaveNotify;
                    partDoc.FileSaveAsNotify2 -= SwAddin_FileSaveAsNotify2;
                }
                if (assemblyDoc != null)
                {
                    assemblyDoc.FileSaveNotify -= SwAddin_FileSaveNotify;
                    assemblyDoc.FileSaveAsNotify2 -= SwAddin_FileSaveAsNotify2;
                }
            }
            _rennetorModelDocEventsAttached = attach;
        }
    }

    /// <summary>
    /// State of loading a model or starting a new session.
    /// </summary>
    internal static class ModelLoading
    {
        /// <summary>
        /// Set when the user cancels while a new session is being started; the loader stops then.
        /// </summary>
        internal static bool CancelLoading { get; set; }
    }
}
