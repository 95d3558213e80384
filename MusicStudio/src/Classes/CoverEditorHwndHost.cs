/*
 * Hosts a native cover editor window inside WPF. BuildWindowCore creates it under the WPF parent
 * and hands it a managed callback. The native side then reports wizard changes through that
 * callback, which re-raises them as .NET events and reads text arguments from UTF-16 pointers.
 * DestroyWindowCore releases the native handle, and Idle forwards idle time to the native editor.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using MusicStudio.Interop;

namespace MusicStudio.Classes
{
    public class CoverEditorHwndHost : HwndHost
    {
        /// <summary>
        /// The delegate is held in a field for the host's lifetime because the native editor
        /// receives a pointer to it. If nothing kept it referenced, garbage collection could remove
        /// it while callbacks still arrive.
        /// </summary>
        private CoverEditor.CoverEditorWizardCallback m_callback;
        private HandleRef hwndHost;

        public event SetStringHandler SetWindowTitle;
        public event SetStringHandler SetPageTitle;
        public event SetStringHandler SetPageSubTitle;
        public event SetStringHandler ShowHelpTopic;
        public event SetStringHandler RunLinkTarget;
        public event CoverEditorEventHandler PageChanged;
        public event CoverEditorEventHandler GotoMainMenu;
        public delegate void SetStringHandler(object sender, string sText);
        public delegate void ShouldUpdateCacheHandler(CoverEditorHwndHost sender);
        public delegate void CoverEditorEventHandler(object sender);

        public CoverEditorHwndHost() : base()
        {
            m_callback = new CoverEditor.CoverEditorWizardCallback(onCoverEditorCallback);
        }

        /// <summary>
        /// Copies the string without releasing the pointer, unlike the ainet strings in
        /// AshInetHelper, so that memory is left to the native side.
        /// </summary>
        private string getStringFromIntPtrNoFree(IntPtr ptr)
        {
            return Marshal.PtrToStringUni(ptr);
        }

        /// <summary>
        /// Unknown callback types are ignored, as is any type whose event has no subscribers.
        /// Page-change and main-menu notices ignore pData.
        /// </summary>
        private void onCoverEditorCallback(CoverEditor.CoverEditorCallbackType nType, IntPtr pData)
        {
            switch (nType)
            {
                default:
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_SET_WINDOW_TITLE:
                    if (SetWindowTitle != null)
                    {
                        SetWindowTitle.Invoke(this, getStringFromIntPtrNoFree(pData));
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_SET_PAGE_TITLE:
                    if (SetPageTitle != null)
                    {
                        SetPageTitle.Invoke(this, getStringFromIntPtrNoFree(pData));
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_SET_PAGE_SUBTITLE:
                    if (SetPageSubTitle != null)
                    {
                        SetPageSubTitle.Invoke(this, getStringFromIntPtrNoFree(pData));
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_ON_PAGE_CHANGED:
                    if (PageChanged != null)
                    {
                        PageChanged.Invoke(this);
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_GOTO_MAIN_MENU:
                    if (GotoMainMenu != null)
                    {
                        GotoMainMenu.Invoke(this);
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_SHOW_HELPTOPIC:
                    if (ShowHelpTopic != null)
                    {
                        ShowHelpTopic.Invoke(this, getStringFromIntPtrNoFree(pData));
                    }
                    break;
                case CoverEditor.CoverEditorCallbackType.WIZARD_RUN_LINK_TARGET:
                    if (RunLinkTarget != null)
                    {
                        RunLinkTarget.Invoke(this, getStringFromIntPtrNoFree(pData));
                    }
                    break;
            }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The handle is kept in hwndHost as well as returned to WPF, which later passes it
            // back to DestroyWindowCore.
            hwndHost = new HandleRef(this, CoverEditor.CreateCoverEditorHandle(hwndParent, "", m_callback));
            return hwndHost;
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            CoverEditor.ReleaseCoverEditorHandle(hwnd);
        }

        /// <summary>
        /// The base implementation is not called. Because handled stays false, each message
        /// continues to the hosted window's normal processing.
        /// </summary>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Not needed to pass to internal
            handled = false;
            return IntPtr.Zero;
        }

        internal void Idle()
        {
            // This class never calls Idle itself, so the native idle work runs only when the owner
            // calls it.
            CoverEditor.Idle();
        }
    }
}
