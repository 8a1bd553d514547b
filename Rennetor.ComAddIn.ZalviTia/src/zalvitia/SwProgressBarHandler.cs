/*
 * Wraps the SolidWorks user progress bar behind IProgressBarHandler. The constructor fetches the
 * bar from SwApp, and each method then forwards to that same instance. Exceptions are caught and
 * traced or logged rather than passed on, values above 100 are clamped, and an uninitialized bar
 * is started on first update.
 */
using System;
using System.Diagnostics;
using Rennetor.ComAddIn.AddIn.ProgressHandling;
using Rennetor.ComAddIn.ZalviTia;
using Rennetor.ComAddIn.ZalviTia.Common;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace zalvitia
{
    internal class SwProgressBarHandler: IProgressBarHandler
    {
        private UserProgressBar _progressBar;

        private ISldWorks SwApp
        {
            get { return SwAddin.SwApp; }
        }

        public SwProgressBarHandler()
        {
            if (_progressBar == null)
            {
                // The bar is fetched once per handler and shared by all methods; the out value may
                // still be null, and later calls then throw inside their catch blocks.
                SwApp.GetUserProgressBar(out _progressBar);
            }
        }

        public void StartProgressBar(int start, int end, string titel)
        {
            try
            {
                // The success flag is ignored, and any exception, including a null bar, is written
                // to the debug file.
                bool success = _progressBar.Start(start, end, titel);
            }
            catch (Exception ex)
            {
                DebugMsgOutputer.writeExceptionToFile(ex);
            }
        }

        public void EndProgressBar()
        {
            if (_progressBar != null)
            {
                try
                {
                    bool success = _progressBar.End();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This reports only whether a bar object was obtained, not whether Start has run.
        /// </summary>
        public bool IsProgressBarStarted()
        {
            if (_progressBar == null)
            {
                return false;
            }

            return true;
        }

        public void UpdateProgressValue(int progressValue)
        {
            try
            {
                // Values above 100 are clamped, so 150 is sent as 100; negative values pass
                // through unchanged.
                var errorCode = _progressBar.UpdateProgress(progressValue > 100 ? 100 : progressValue);

                switch ((swUpdateProgressError_e)errorCode)
                {
                    case swUpdateProgressError_e.swUpdateProgressError_NotInitialized:
                        Trace.WriteLine("The Progressbar is not initialized. Trying to start it.");
                        // The bar is started with range 0 to 100 and an empty title, then control
                        // jumps to break; the current value is not sent again.
                        StartProgressBar(0, 100, "");
                        goto case swUpdateProgressError_e.swUpdateProgressError_UnknownError;
                    case swUpdateProgressError_e.swUpdateProgressError_UnknownError:
                    case swUpdateProgressError_e.swUpdateProgressError_Success:
                    case swUpdateProgressError_e.swUpdateProgressError_UserCancel:
                    case swUpdateProgressError_e.swUpdateProgressError_OutOfBounds:
                        break;
                    default:
                        // Any unlisted code throws here, and the catch below traces it.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
            }
        }

        public void UpdateProgressTitle(string progressTitle)
        {
            try
            {
                _progressBar.UpdateTitle(progressTitle);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
            }
        }
    }
}
