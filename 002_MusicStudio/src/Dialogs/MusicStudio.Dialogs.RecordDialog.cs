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
    using Peru;
    using MusicStudio;
    using MusicStudio.Classes;
    using MusicStudio.Interfaces;
    using MusicStudio.Interop;
    using MusicStudio.Interop.Exceptions;
    
    
    /// <summary>
    /// RecordDialog
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class RecordDialog : Common.ChromelessWindow, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        private IWorker worker;
        
        private bool abort;
        
        private ZallaLio thread;
        
        private MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler recordingVolumeCallback;
        
        private bool m_bResultOk = true;
        
        #line hidden
        
        #line 91 "..\..\..\..\Dialogs\RecordDialog.xaml"
        internal System.Windows.Controls.Image onAirImage;
        
        #line default
        #line hidden
        
        #line 92 "..\..\..\..\Dialogs\RecordDialog.xaml"
        internal MusicStudio.Dialogs.DigitalTimeControl digitalTimeControl;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public RecordDialog(Window owner) {
            this.InitializeComponent();
            this.Owner = owner;
            base.Init();
            this.Resizable = false;
            this.Moveable = false;
            this.DataContext = this;
        }
        
        public new bool HandleShowModal() {
            IAudioInDevice device = AppInfo.Project as IAudioInDevice;
            Peru.Media.AudioFormat desiredFormat = device.AudioInDevice.FindBestFittingAudioFormat(44100, 2, 2);
            device.AudioInDevice.Open(desiredFormat);
            this.recordingVolumeCallback = new MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler(this.RecordingVolumeCallbackFunc);
            this.worker = AppInfo.Project.CreateWorker();
            if ((this.worker is RecordWorker)) {
                (this.worker as RecordWorker).setVolumeCallback(new MusicStudio.Interop.Classes.AudioSource.RecordingVolumeCallbackHandler(this.RecordingVolumeCallbackFunc));
            }
            this.thread = new ZallaLio();
            this.thread.WorkerSupportsCancellation = true;
            this.thread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.thread_DoWork);
            this.thread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.thread_RunWorkerCompleted);
            this.thread.RunWorkerAsync();
            System.Nullable<bool> dialogResult = this.ShowDialog();
            return (dialogResult.GetValueOrDefault() && dialogResult.HasValue);
        }
        
        private void Ok_Click(object sender, EventArgs e) {
            this.m_bResultOk = true;
            this.abort = true;
            this.worker.Aborted = true;
        }
        
        private void Stop_Click(object sender, EventArgs e) {
            if ((System.Windows.MessageBox.Show(Lang._("MusicStudio.Dialogs.RecordDialog.Message.Abort.Text", "Abort the current operation?"), Lang._("MusicStudio.Dialogs.RecordDialog.Message.Abort.Caption", "Abort"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)) {
                this.m_bResultOk = false;
                this.abort = true;
                if ((this.worker is RecordWorker)) {
                    (this.worker as RecordWorker).DontAddFile = true;
                }
                this.worker.Aborted = true;
            }
        }
        
        private void thread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            this.worker.Progress += new Types.ProgressHandler(this.worker_Progress);
            this.worker.Execute();
        }
        
        public void RecordingVolumeCallbackFunc(double fLeft, double fRight) {
            this.Dispatcher.BeginInvoke(new Action<double>(delegate(double _left) {
            }), fLeft);
        }
        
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
        
        private void thread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
            this.DialogResult = new Nullable<bool>(this.m_bResultOk);
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MusicStudio;component/dialogs/recorddialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Dialogs\RecordDialog.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.onAirImage = ((System.Windows.Controls.Image)(target));
            return;
            case 2:
            this.digitalTimeControl = ((MusicStudio.Dialogs.DigitalTimeControl)(target));
            return;
            case 3:
            ((Common.ImageButton)(target)).Click += new System.EventHandler(this.Ok_Click);
            return;
            case 4:
            ((Common.ImageButton)(target)).Click += new System.EventHandler(this.Stop_Click);
            return;
            }
            this._contentLoaded = true;
        }
    }
}
