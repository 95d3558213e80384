using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop
{
    /// <summary>
    /// Controls the embedded cover editor inside the given WPF control
    /// </summary>
    public class CoverEditor
    {


        /// <summary>
        /// Enum for CoverEditor wizard callback types
        /// </summary>
        public enum CoverEditorCallbackType
        {
            /// <summary>
            /// Set window title
            /// </summary>
            WIZARD_SET_WINDOW_TITLE = 1,

            /// <summary>
            /// Set page title
            /// </summary>
            WIZARD_SET_PAGE_TITLE = 2,

            /// <summary>
            /// Set page subtitle
            /// </summary>
            WIZARD_SET_PAGE_SUBTITLE = 3,

            /// <summary>
            /// Current page was changed
            /// </summary>
            WIZARD_ON_PAGE_CHANGED = 4,

            /// <summary>
            /// Indicates cancel action
            /// </summary>
            WIZARD_GOTO_MAIN_MENU = 5,

            /// <summary>
            /// Request to show help topic. Return non-zero if handled
            /// </summary>
            WIZARD_SHOW_HELPTOPIC = 6,

            /// <summary>
            /// Request to run a link target
            /// </summary>
            WIZARD_RUN_LINK_TARGET = 7
        }


        /// <summary>
        /// Delegate function for CoverEditor wizard callback function
        /// </summary>
        /// <param name="nType">Type of callback</param>
        /// <param name="pData">Additional information</param>
        [UnmanagedFunctionPointer( CallingConvention.StdCall )]
        public delegate void CoverEditorWizardCallback( CoverEditorCallbackType nType, IntPtr pData );


        /// <summary>
        /// Creates CoverEditor object and associates it with the given handle.
        /// </summary>
        /// <param name="ptr">Parent window handle</param>
        /// <param name="sData">Some string data to pass to wizard callback</param>
        /// <param name="callback">Callback pointer</param>
        /// <returns>Pointer to CoverEditor object</returns>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern IntPtr MUSICSTUDIO_CreateCoverEditorHandle( IntPtr ptr, [MarshalAs( UnmanagedType.LPWStr )] string sData, CoverEditorWizardCallback callback );
        /// <summary>
        /// Destroys CoverEditor object associated with the given handle.
        /// </summary>
        /// <param name="ptr">Pointer to CoverEditor object to release</param>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern void MUSICSTUDIO_ReleaseCoverEditorHandle( IntPtr ptr );
        /// <summary>
        /// Page functions take no handle and work on the single current embedded editor.
        /// </summary>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoNextPage();
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoPrevPage();
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_CanGotoNextPage();
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsLastPage();
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsFirstPage();
        /// <summary>
        /// Raw native values; the wrappers turn flags into bool with != 0 and return counts and
        /// indexes unchanged.
        /// </summary>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetTotalPageCount();
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetCurrentPageIndex();
        /// <summary>
        /// Display CoverEditor help file
        /// </summary>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_ShowHelp();
        /// <summary>
        /// Colour parts are passed as int with no range check; 0 to 255 per channel is what callers
        /// are expected to give.
        /// </summary>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetBackgroundColor( int r, int g, int b );
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetToolbarBackgroundColor( int r, int g, int b );
        /// <summary>
        /// Notify editor about clean start of new project. Will clear temp directory if file
        /// was opened directory from new page in some cases.
        /// </summary>
        /// <param name="bForce">Force project cleaning</param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_NewProject( bool bForce );
        /// <summary>
        /// Called from client idle handler
        /// </summary>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_EMBEDDEDCOVEREDITOR_Idle();


        /// <summary>
        /// Wrapper function for MUSICSTUDIO_CreateCoverEditorHandle
        /// </summary>
        /// <param name="handle">Parent window handle</param>
        /// <param name="sData">Some string data to pass to wizard callback</param>
        /// <param name="callback">Callback pointer</param>
        /// <returns>Pointer to CoverEditor object</returns>
        public static IntPtr CreateCoverEditorHandle( HandleRef handle, string sData, CoverEditorWizardCallback callback )
        {
            // Only the raw handle goes to native code. The callback delegate is not stored here,
            // so the caller must keep it referenced for as long as the editor exists.
            return MUSICSTUDIO_CreateCoverEditorHandle( handle.Handle, sData, callback );
        }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_ReleaseCoverEditorHandle
        /// </summary>
        /// <param name="handle">Pointer to CoverEditor object to release</param>
        public static void ReleaseCoverEditorHandle( HandleRef handle ) { MUSICSTUDIO_ReleaseCoverEditorHandle( handle.Handle ); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoNextPage
        /// </summary>
        /// <returns></returns>
        public static bool GotoNextPage() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoNextPage() != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_NewProject
        /// </summary>
        /// <param name="bForce">Force project cleaning</param>
        /// <returns></returns>
        public static bool NewProject( bool bForce ) { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_NewProject( bForce ) != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoPrevPage
        /// </summary>
        /// <returns></returns>
        public static bool GotoPrevPage() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GotoPrevPage() != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_CanGotoNextPage
        /// </summary>
        /// <returns></returns>
        public static bool CanGotoNextPage() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_CanGotoNextPage() != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsLastPage
        /// </summary>
        /// <returns></returns>
        public static bool IsLastPage() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsLastPage() != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsFirstPage
        /// </summary>
        /// <returns></returns>
        public static bool IsFirstPage() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_IsFirstPage() != 0; }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetTotalPageCount
        /// </summary>
        /// <returns></returns>
        public static int GetTotalPageCount() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetTotalPageCount(); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetCurrentPageIndex
        /// </summary>
        /// <returns></returns>
        public static int GetCurrentPageIndex() { return MUSICSTUDIO_EMBEDDEDCOVEREDITOR_GetCurrentPageIndex(); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_ShowHelp
        /// </summary>
        public static void ShowHelp() { MUSICSTUDIO_EMBEDDEDCOVEREDITOR_ShowHelp(); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetBackgroundColor
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        public static void SetBackgroundColor( int r, int g, int b ) { MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetBackgroundColor( r, g, b ); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetToolbarBackgroundColor
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        public static void SetToolbarBackgroundColor( int r, int g, int b ) { MUSICSTUDIO_EMBEDDEDCOVEREDITOR_SetToolbarBackgroundColor( r, g, b ); }
        /// <summary>
        /// Wrapper function for MUSICSTUDIO_EMBEDDEDCOVEREDITOR_Idle
        /// </summary>
        public static void Idle() { MUSICSTUDIO_EMBEDDEDCOVEREDITOR_Idle(); }
    }
}
