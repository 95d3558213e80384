/*
 * Shows a modal dialog while the project's audio-in device records. HandleShowModal opens the
 * device in a format close to 44100, 2, 2, starts a background worker and then blocks in
 * ShowDialog. The worker starts recording and, every 200 ms, posts the recording position to the
 * time display until Ok or a confirmed Stop sets the abort flag. It then stops the device, and the
 * completion handler closes the dialog with m_bResultOk as its result.
 */
namespace MusicStudio.Dialogs {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using Common;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Ash_Lang2.Interop;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Interfaces;
    using MusicStudio.Interop.Exceptions;
    
    
    /// <summary>
    /// RecordDialog
    /// </summary>
    public partial class RecordDialog : Common.ChromelessWindow, System.ComponentModel.INotifyPropertyChanged {
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        /// <summary>
        /// Written by the button handlers on the UI thread and read by worker_Progress on the
        /// worker thread; once it is set, the loop ends.
        /// </summary>
        private bool abort;
        
        private BackgroundWorkerEx thread;
        
        private MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler recordingVolumeCallback;
        
        /// <summary>
        /// Starts true; a confirmed Stop or a failed StartRecording sets it to false.
        /// </summary>
        private bool m_bResultOk = true;
        
        /// <summary>
        /// The dialog binds to itself and can't be moved or resized.
        /// </summary>
        public RecordDialog(Window owner) {
            this.InitializeComponent();
            this.Owner = owner;
            base.Init();
            this.Resizable = false;
            this.Moveable = false;
            this.DataContext = this;
        }
        
        /// <summary>
        /// The device is opened and the worker started before ShowDialog, because ShowDialog blocks
        /// until thread_RunWorkerCompleted sets DialogResult. Returns true only when that result is
        /// true.
        /// </summary>
        public new bool HandleShowModal() {
            IAudioInDevice device = AppInfo.Project as IAudioInDevice;
            Peru.Media.AudioFormat desiredFormat = device.AudioInDevice.FindBestFittingAudioFormat(44100, 2, 2);
            device.AudioInDevice.Open(desiredFormat);
            this.recordingVolumeCallback = new MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler(this.RecordingVolumeCallbackFunc);
            this.thread = new BackgroundWorkerEx();
            this.thread.WorkerSupportsCancellation = true;
            this.thread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.thread_DoWork);
            this.thread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.thread_RunWorkerCompleted);
            this.thread.RunWorkerAsync();
            System.Nullable<bool> dialogResult = this.ShowDialog();
            return (dialogResult.GetValueOrDefault() && dialogResult.HasValue);
        }
        
        /// <summary>
        /// Ends the recording loop but keeps the successful result.
        /// </summary>
        private void Ok_Click(object sender, EventArgs e) {
            this.m_bResultOk = true;
            this.abort = true;
        }
        
        /// <summary>
        /// After confirmation the result becomes false and the device's DontAddFile is set, then
        /// the loop is ended.
        /// </summary>
        private void Stop_Click(object sender, EventArgs e) {
            if ((System.Windows.MessageBox.Show(Lang._("MusicStudio.Dialogs.RecordDialog.Message.Abort.Text", "Abort the current operation?"), Lang._("MusicStudio.Dialogs.RecordDialog.Message.Abort.Caption", "Abort"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)) {
                this.m_bResultOk = false;
                this.abort = true;
                (AppInfo.Project as IAudioInDevice).AudioInDevice.DontAddFile = true;
            }
        }
        
        private void thread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            // The device records on its own thread; this loop shows its position until stopped.
            AudioRecordingDevice device = (AppInfo.Project as IAudioInDevice).AudioInDevice;
            // If recording can't start, the worker returns with a false result, and the completion
            // handler closes the dialog.
            if (!device.StartRecording(AppInfo.Project as Classes.Projects.RecordProject)) {
                this.m_bResultOk = false;
                return;
            }
            while (this.worker_Progress(Types.ProgressType.RECORDING, null, device.RecordingPosition))
                System.Threading.Thread.Sleep(200);
            device.StopRecording(true);
        }
        
        public void RecordingVolumeCallbackFunc(double fLeft, double fRight) {
            this.Dispatcher.BeginInvoke(new Action<double>(delegate(double _left) {
            }), fLeft);
        }
        
        /// <summary>
        /// Returns false once abort is set, which ends the worker loop. Otherwise it posts the
        /// position to the UI thread; for example, 3725.7 is truncated to 3725 seconds and shown as
        /// 1 h 2 min 5 s.
        /// </summary>
        private bool worker_Progress(Types.ProgressType progressType, string progressText, double progress) {
            if (this.abort) {
                return false;
            }
            this.Dispatcher.BeginInvoke(new Action<double>(delegate(double _progress) {
                TimeSpan duration = TimeSpan.FromSeconds(((int)(_progress)));
                this.digitalTimeControl.Hours = duration.Hours;
                this.digitalTimeControl.Minutes = duration.Minutes;
                this.digitalTimeControl.Seconds = duration.Seconds;
            }), progress);
            return true;
        }
        
        /// <summary>
        /// Setting DialogResult closes the modal window and so ends HandleShowModal's ShowDialog
        /// call.
        /// </summary>
        private void thread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            this.DialogResult = new Nullable<bool>(this.m_bResultOk);
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
    }
}
