/*
 * A small owned progress window that fades in and out and shows a progress bar. The user requests
 * an abort by clicking it or trying to close it. ShowWindow resets the abort flag, and Aborted
 * reports the request. Close attempts are cancelled until HideWindow runs, and HideWindow hides
 * rather than closes, so the same window can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MusicStudio.Pages.Editor
{
    public partial class ProgressWindow : Common.ChromelessWindow
    {
        /// <summary>
        /// False while shown, so close requests are cancelled; HideWindow sets it true.
        /// </summary>
        private bool m_bCanClose;

        public ProgressWindow(Window owner)
        {
            this.InitializeComponent();
            this.Init();
            Resizable = false;
            Moveable = false;
            this.Cursor = Cursors.Hand;
            this.Owner = owner;
        }

        public bool Aborted { get; set; }

        public void ShowWindow()
        {
            Aborted = false;
            m_bCanClose = false;
            this.BeginStoryboard((Storyboard)Resources["fadeInWindow"]);
            this.Show();
        }
        public void HideWindow()
        {
            m_bCanClose = true;

            // The shared storyboard is cloned, so the Completed handler hangs on a copy and does
            // not pile up on the resource across calls.
            Storyboard storyboard = ((Storyboard)Resources["fadeOutWindow"]).Clone();
            storyboard.Completed += (s, e) =>
            {
                this.Hide();
            };
            this.BeginStoryboard(storyboard);
        }
        public double Maximum
        {
            get
            {
                return this.progressBar.Maximum;
            }
            set
            {
                this.progressBar.Maximum = value;
            }
        }
        public double Progress
        {
            get
            {
                return this.progressBar.Value;
            }
            set
            {
                this.progressBar.Value = value;
            }
        }
        /// <summary>
        /// Any close attempt counts as an abort, even when the close itself is cancelled.
        /// </summary>
        private void chromelessWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Aborted = true;
            e.Cancel = !m_bCanClose;
        }

        private void chromelessWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            this.BeginStoryboard((Storyboard)Resources["abortFadeIn"]);
        }
        private void chromelessWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            this.BeginStoryboard((Storyboard)Resources["abortFadeOut"]);
        }
        private void chromelessWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Aborted = true;
        }
    }
}
