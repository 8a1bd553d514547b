/*
 * Shows a splash screen or progress window on a separate thread while work runs, sharing a single
 * instance guarded by a lock and a reference count. The first SplashUp with startAlone creates the
 * instance and starts the thread; later SplashUp calls only change the label and raise the count.
 * Each SplashDown moves progress forward by a fixed step and clears the instance when the count
 * reaches zero. The window thread polls the shared state about once a second and closes its window
 * when the instance is cleared or replaced, the count reaches zero, or the hide button is pressed.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System;

namespace Rennetor.ComAddIn.ZalviTia
{
    public delegate void MouseLBClickEventHandler(object sender, MouseLBClickEventArgs e);
    public class StatusHandler
    {
        private static StatusHandler _statusHandler;
        private string _label;
        private Image _backgroundImage;
        /// <summary>
        /// Static, so it is shared by every instance; it counts SplashUp calls not yet matched by
        /// SplashDown.
        /// </summary>
        private static int _referenceCount = 0;
        private static readonly object _syncRoot = new object();
        private bool _visible = true;

        private int _progress;
        private int _progressIncrement;
        /// <summary>
        /// Integer division: 3 tasks give a step of 33, so three SplashDown calls reach 99, not
        /// 100. A value of 0 throws DivideByZeroException, and values over 100 give a step of 0.
        /// </summary>
        private StatusHandler(string label, Image backgroundImage, int approxRemainingTasks)
        {
            this._label = label;
            this._backgroundImage = backgroundImage;
            this._progressIncrement = 100 / approxRemainingTasks;
        }

        /// <summary>
        /// An instance property that reads and writes the static counter.
        /// </summary>
        public int ReferenceCount
        {
            get { return StatusHandler._referenceCount; }
            set { StatusHandler._referenceCount = value; }
        }

        /// <summary>
        /// If no instance exists and startAlone is false, nothing happens and the count stays the
        /// same. If an instance exists, only the label and the count change; the image and task
        /// count are ignored.
        /// </summary>
        public static void SplashUp(string label, Image backgroundImage, int approxFollowingTasks, bool startAlone)
        {
            // The lock covers the whole if/else statement that follows.
            lock (_syncRoot)
            if (StatusHandler._statusHandler == null && startAlone)
            {
                StatusHandler._statusHandler = new StatusHandler(label, backgroundImage, approxFollowingTasks);
                // The forms are built here on the caller's thread, but they are shown and updated
                // on the new thread.
                SplashScreenThread splashScreen = new SplashScreenThread(StatusHandler._statusHandler);
                ThreadStart threadStart = new ThreadStart(splashScreen.RunSplash);
                Thread thread = new Thread(threadStart);
                thread.Start();
                _referenceCount++;
            }
            else
            {
                if (StatusHandler._statusHandler != null)
                {
                    StatusHandler._statusHandler._label = label;
                    _referenceCount++;
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no instance. When the count reaches zero the instance is
        /// cleared, which ends the polling loop and closes the window.
        /// </summary>
        public static void SplashDown()
        {
            lock (_syncRoot)
            if (StatusHandler._statusHandler != null)
            {
                // Clamped at 100: a step of 40 gives 40, 80 and then 100.
                StatusHandler._statusHandler._progress = Math.Min(StatusHandler._statusHandler._progress + StatusHandler._statusHandler._progressIncrement, 100);

                if (--_statusHandler.ReferenceCount == 0)
                    StatusHandler._statusHandler = null;
            }
        }

        /// <summary>
        /// Needs an active instance; with none, the field access throws NullReferenceException.
        /// There is no lock, and the change shows on the next poll, up to a second later.
        /// </summary>
        public static void SplashHide()
        {
            StatusHandler._statusHandler._visible = false;
        }

        public static void SplashShow()
        {
            StatusHandler._statusHandler._visible = true;
        }

        public int Progress
        {
            get { return _progress; }
        }

        public string Label
        {
            get { return _label; }
        }

        /// <summary>
        /// Owns the window for one handler: a SplashScreen when there is a background image,
        /// otherwise a ProgressWindow.
        /// </summary>
        private class SplashScreenThread
        {
            StatusHandler _handler;
            SplashScreen _splashScreen;
            ProgressWindow _progressWindow;
            bool _hidden;

            public SplashScreenThread(StatusHandler handler)
            {
                this._handler = handler;
                if (_handler._backgroundImage != null)
                {
                    _splashScreen = new SplashScreen(handler._backgroundImage);
                    _splashScreen.ProgressbarPercentage = this._handler.Progress;
                }
                else
                {
                    _progressWindow = new ProgressWindow();
                    _progressWindow.ProgressbarPercentage = this._handler.Progress;
                    _progressWindow.Label = this._handler._label;
                }
            }

            public void RunSplash()
            {
                if (_splashScreen != null)
                {
                    _splashScreen.Show();
                    // The hide button sets _hidden, which the loop checks on its next pass.
                    _splashScreen.HideBtn.Click += new EventHandler(HideBtn_Click); 
                }
                else if (_progressWindow != null)
                {
                    _progressWindow.Show();
                }
                // No Application.Run loop runs on this thread, so DoEvents is what processes the
                // window's messages.
                System.Windows.Forms.Application.DoEvents();

                // The identity check ends this loop if SplashUp creates a new instance after the
                // count has reached zero.
                while (!_hidden && StatusHandler._statusHandler == _handler && _handler.ReferenceCount > 0)
                {
                    // Updates to progress, label and visibility therefore appear up to a second
                    // late.
                    Thread.Sleep(1 * 1000);
                    if (_splashScreen != null)
                    {
                        _splashScreen.ProgressbarPercentage = _handler.Progress;
                        _splashScreen.Visible = _handler._visible;
                    }
                    else if (_progressWindow != null)
                    {
                        // Only the progress window shows relabeling from later SplashUp calls; the
                        // splash screen never shows the label.
                        _progressWindow.Label = _handler.Label;
                        _progressWindow.ProgressbarPercentage = this._handler.Progress;
                        _progressWindow.Visible = _handler._visible;
                    }
                    System.Windows.Forms.Application.DoEvents();
                }
                // Windows destroys a thread's windows when the thread ends; Mono keeps them, so the window is closed here.
                if (_splashScreen != null) _splashScreen.Close();
                if (_progressWindow != null) _progressWindow.Close();
            }

            private void HideBtn_Click(object sender, EventArgs e)
            {
                // Ends the refresh loop at once, while the count and handler instance stay set
                // until the matching SplashDown calls run.
                _hidden = true;
            }
        }
    }
}
