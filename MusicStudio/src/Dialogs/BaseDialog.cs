using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// base dialog class with OK and Cancel buttons
    /// sub classes insert thier own content
    /// </summary>
    [TemplatePart(Name = "PART_OKButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_BottomPanel", Type = typeof(StackPanel))]
    [TemplatePart(Name ="PART_ButtonPanel",Type =typeof(StackPanel) )]
    public class BaseDialog : ChromelessShortCutWindow
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private string m_Helptopic = "";
        /// <summary>
        /// Set once the blur has been reverted, so the second pass through OnClosing lets the
        /// window actually close.
        /// </summary>
        protected bool m_bShouldClose = false;        

        protected Button m_helpButton;
        protected Button m_showShortcutsButton;
        protected Button m_okButton;
        protected Button m_cancelButton;
        protected StackPanel m_BottomPanel;
        protected StackPanel m_buttonPanel;

        public static readonly DependencyProperty ShowOkButtonProperty = DependencyProperty.Register("ShowOkButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowAbortButtonProperty = DependencyProperty.Register("ShowAbortButton", typeof(bool), typeof(BaseDialog), new UIPropertyMetadata(true));
        public static readonly DependencyProperty BottomContentProperty = DependencyProperty.Register("BottomContent", typeof(object), typeof(BaseDialog), new PropertyMetadata(null));                
        
        /// <summary>
        /// Receives true when Cancel was pressed and false for OK; returning false keeps the dialog
        /// open.
        /// </summary>
        public delegate bool BaseDialogCanCloseHandler(bool bIsAborted);
        /// <summary>
        /// Delegate called when window tries to close.  Sub classes can attach to this delegate and provide last minute validation.  If the 
        /// validation fails, the delegate should return FALSE
        /// </summary>
        public event BaseDialogCanCloseHandler CanClose;


        public delegate void HelpClickHandler(string helpTopic);
        public event HelpClickHandler onHelpClick;


        static BaseDialog()
        {
            //This OverrideMetadata call tells the system that this elements DefaultStyleKey is really the type
            //of this class.  In this manner, we can create a style that is targeted at this object without 
            //having to tag it with style keys, etc..  Essentially this is equivalent of the VS.NET "Convert to Style"
            //context menu item on generic user controls
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDialog), new FrameworkPropertyMetadata(typeof(BaseDialog)));      
        }

        public BaseDialog()
        {
            doInitBaseDialog("");
        }

        public BaseDialog(string helpTopic = "")
        {
            doInitBaseDialog(helpTopic);
        }

        /// <summary>
        /// Runs on the finalizer thread at an unspecified time after the dialog is unreachable; it
        /// only detaches the button handlers and drops the references.
        /// </summary>
        ~BaseDialog()
        {
            if (m_okButton != null)
                m_okButton.Click -= m_okButton_MouseButtonUp;

            m_okButton = null;

            if (m_cancelButton != null)
                m_cancelButton.Click -= m_cancelButton_MouseButtonUp;

            m_cancelButton = null;

            if (m_helpButton != null)
                m_helpButton.Click -= HelpButton_Click;

            m_helpButton = null;

            if (m_showShortcutsButton != null)
                m_showShortcutsButton.Click -= M_showShortcutsButton_Click;

            m_showShortcutsButton = null;
            m_BottomPanel = null;
            m_buttonPanel = null;
        }

        private void doInitBaseDialog(string helpTopic)
        {
            // Result starts as true, so a dialog closed without OK or Cancel, for example from the
            // window frame, still makes HandleShowModal return true.
            Result = true;

            m_okButton = null;
            m_cancelButton = null;

            m_helpButton = null;
            m_showShortcutsButton = null;

            m_Helptopic = helpTopic;

            // Init runs before Loaded is hooked. The modal popup style is applied only when no
            // style has been set by then.
            Init();

            this.Loaded += BaseDialog_Loaded;
            this.Resizable = false; //dialogs are normally static size
            this.Moveable = true;   //movable dialogs
            BlurMainWindow = true;
            
            if(Style == null)
                Style = Application.Current.Resources["MusicStudio.Style.ModalPopupDialog"] as Style;

            log.Info("Created Dialog: " + this.GetType().ToString());
        }


        /// <summary>
        /// Calls the ShowDialog method of the window, returns the internal result value
        /// </summary>        
        public bool HandleShowModal()
        {
            // Blurs before ShowDialog because ShowDialog blocks until the dialog closes; OnClosing
            // reverts the blur.
            if (BlurMainWindow)
                AppInfo.MainWindow.BlurBackground();

            ShowDialog();
            return Result;
        }

        /// <summary>
        /// we want to wait till the dialog is loaded so we can center it on its owner
        /// otherwise the ActualWidth property is not set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (Owner != null)
            {
                // Centering is deferred through the dispatcher so layout has run and ActualWidth
                // is set.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CenterOnParent(Owner);

                    return;

                }), null);                
            }
        }

        protected override void OnContentRendered(EventArgs e)
        {
            // F1 is registered only when the help button is visible, which requires both a help
            // topic and a HelpButton in the template.
            if (m_helpButton != null && m_helpButton.Visibility == Visibility.Visible)
                AddShortCut(new KeyGesture(Key.F1), "Help", Lang._("MusicStudio.Shortcut.Dialog.Help", "Open the help topic for this dialog."));

            //show the shortcut button only if there are more shortcuts than the help shortcut
            if (m_showShortcutsButton != null)
            {
                // The F1 entry is not counted, so the shortcuts button appears only when the
                // dialog has shortcuts of its own.
                int helpShortCutCount = (m_helpButton != null && m_helpButton.Visibility == Visibility.Visible) ? 1 : 0;

                if (this.GetShortCuts().Count > helpShortCutCount)
                    m_showShortcutsButton.Visibility = Visibility.Visible;
                else
                    m_showShortcutsButton.Visibility = Visibility.Collapsed;
            }

            base.OnContentRendered(e);
        }

        protected override bool doExecuteShortCut(string sCommand)
        {
            // Without a help topic, F1 returns false and the shortcut is left unhandled.
            if(sCommand=="Help" && !string.IsNullOrEmpty(m_Helptopic))            
            {
                // A subscribed onHelpClick handler replaces the application help viewer.
                if (onHelpClick != null)
                    onHelpClick(m_Helptopic);
                else 
                    ((App)Application.Current).ShowHelp(m_Helptopic);

                return true;
            }
            return false;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The first pass cancels the close and reverts the blur. The callback sets
            // m_bShouldClose and calls Close again, which then takes the else branch. Shortcuts
            // are removed and the close is logged only on that final pass.
            if (BlurMainWindow && !m_bShouldClose)
            {
                e.Cancel = true;
                AppInfo.MainWindow.RevertBackground(() => { m_bShouldClose = true; Close(); });
            }
            else
            {
                m_bShouldClose = true;
                RemoveShortCutsOfObject(this);
            
                log.Info("Closing Dialog");
            }

            base.OnClosing(e);
        }


        //override the template
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.Template == null)
                return;

            //get the OK button from the template and fire an event when it is clicked
            if (m_okButton != null)
                m_okButton.Click -= m_okButton_MouseButtonUp;

            m_okButton = this.Template.FindName("PART_OKButton", this) as Button;
            if (m_okButton != null)
            {
                m_okButton.Click += m_okButton_MouseButtonUp;

                //if all subsequent inheriting classes want to hide their OK button, set the ShowOkButton property in this window
                //via data binding
                Binding myBind = new Binding("ShowOkButton");
                myBind.Source = this;
                myBind.Converter = new BooleanToVisibilityConverter();
                // ShowOkButton drives both Visibility and IsEnabled, so a hidden OK button is also
                // disabled and cannot be pressed through IsDefault.
                m_okButton.SetBinding(Button.VisibilityProperty, myBind);
                
                Binding myBindIsEnabled = new Binding("ShowOkButton");
                myBindIsEnabled.Source = this;                
                m_okButton.SetBinding(Button.IsEnabledProperty, myBindIsEnabled);
            }

            //get the Cancel button from the template and fire an event when it is clicked
            if (m_cancelButton != null)
                m_cancelButton.Click -= m_cancelButton_MouseButtonUp;

            m_cancelButton = this.Template.FindName("PART_CancelButton", this) as Button;
            if (m_cancelButton != null)
            {
                m_cancelButton.Click += m_cancelButton_MouseButtonUp;

                //if all subsequent inheriting classes want to hide their Cancel button, set the ShowAbortButton property in this window
                //via data binding
                Binding myBind = new Binding("ShowAbortButton");
                myBind.Source = this;
                myBind.Converter = new BooleanToVisibilityConverter();
                // ShowAbortButton works the same way for the Cancel button.
                m_cancelButton.SetBinding(Button.VisibilityProperty, myBind);

                Binding myBindIsEnabled = new Binding("ShowAbortButton");
                myBindIsEnabled.Source = this;
                m_cancelButton.SetBinding(Button.IsEnabledProperty, myBindIsEnabled);
            }


            m_BottomPanel = this.Template.FindName("PART_BottomPanel", this) as StackPanel;
            m_buttonPanel = this.Template.FindName("PART_ButtonPanel", this) as StackPanel;


            if (m_helpButton != null)
                m_helpButton.Click -= HelpButton_Click;

            //get the Help button from the template and fire an event when it is clicked
            m_helpButton = this.Template.FindName("HelpButton", this) as Button;            
            // The help button is shown and hooked only when a non-empty help topic was given.
            if (m_helpButton != null && m_Helptopic.Length>0)
            {
                m_helpButton.Visibility = Visibility.Visible;
                m_helpButton.Click += HelpButton_Click;
            }
            else 
            {
                if (m_helpButton != null)
                    m_helpButton.Visibility = Visibility.Collapsed;
            }


            //get the shortcut button from the template and fire an event when it is clicked
            if (m_showShortcutsButton != null)
                m_showShortcutsButton.Click -= M_showShortcutsButton_Click;

            m_showShortcutsButton = this.Template.FindName("ShortcutsButton", this) as Button;
            if (m_showShortcutsButton != null)
            {
                m_showShortcutsButton.Click += M_showShortcutsButton_Click;


                // Same count rule as in OnContentRendered. The check is repeated there because F1
                // is added only after the content is rendered.
                if (this.GetShortCuts().Count > (m_helpButton != null && m_helpButton.Visibility == Visibility.Visible ? 1 : 0 ))
                {
                    m_showShortcutsButton.Visibility = Visibility.Visible;
                }
                else
                {

                    m_showShortcutsButton.Visibility = Visibility.Collapsed;
                }
            }

        }

        protected void M_showShortcutsButton_Click(object sender, RoutedEventArgs e)
        {
            // Lists this dialog's shortcuts in a second modal dialog.
            var shortCutDialog = new ShowShortcutsDialog(this,this.GetShortCuts());
            shortCutDialog.HandleShowModal();
        }


        /// <summary>
        /// event called whenever the OK button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void m_okButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {
            //the dialog result is a bool? type, since the default can sometimes be NULL
            //if the CanClose method returns FALSE we abort the close operation 
            if (CanClose != null && CanClose(false) == false)
                return;

            // Setting DialogResult on a window shown with ShowDialog already closes it. Result
            // mirrors the value so that HandleShowModal can return a plain bool.
            this.DialogResult = true;
            Result = true;
            this.Close();
        }

        /// <summary>
        /// event called whenever the Cancel button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void m_cancelButton_MouseButtonUp(object sender, RoutedEventArgs e)
        {            
            //if the CanClose method returns FALSE we abort the close operation 
            if (CanClose != null && CanClose(true) == false)
                return;
        
            this.DialogResult = false;
            Result = false;
            this.Close();
        }


        /// <summary>
        /// event called whenever the help button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_Helptopic))
                return;

            if (onHelpClick != null)
                onHelpClick(m_Helptopic);
            else 
                ((App)Application.Current).ShowHelp(m_Helptopic);
        }

        protected override bool AddShortCut(KeyGesture gesture, string sCommand, string sDescription)
        {
            // Registers the shortcut with this dialog as its owner, so that
            // RemoveShortCutsOfObject(this) in OnClosing removes it again.
            return base.AddShortCut(this, gesture, sCommand, sDescription);
        }

        //return value of the dialog
        public bool Result { get; protected set; }

        /// <summary>
        /// When true, every close goes through the two-pass path in OnClosing.
        /// </summary>
        protected bool BlurMainWindow { get; set; }
      

        //sets the OK button as default, if it exists
        protected void setOkButtonAsDefault(bool bIsDefault)
        {
            // Before the template has been applied there is no OK button, and the call does
            // nothing.
            if (m_okButton == null)
                return;

            m_okButton.IsDefault = bIsDefault;
        }

        public bool ShowOkButton
        {
            get { return (bool)GetValue(ShowOkButtonProperty); }
            set { SetValue(ShowOkButtonProperty, value); }
        }

        public bool ShowAbortButton
        {
            get { return (bool)GetValue(ShowAbortButtonProperty); }
            set { SetValue(ShowAbortButtonProperty, value); }
        }

     

        [Description("Gets or sets the content to be displayed at the bottom left of the dialog.")]
        [Category("Layout")]
        public object BottomContent
        {
            get { return GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }
    }
}
