/*
 * Base class for user controls that register keyboard shortcuts with their enclosing
 * ChromelessShortCutWindow. Derived classes override doInitShortCuts to call AddShortCut, and
 * doExecuteShortCut to run a command. InitShortCuts runs the registration once and RemoveShortCuts
 * undoes it. The parent window is looked up again whenever it is still null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Common;

using MusicStudio.Classes;

namespace MusicStudio
{
	namespace Controls
	{
		public class ShortcutUserControl : System.Windows.Controls.UserControl
		{
			public ChromelessShortCutWindow ParentWindow { get; set;}
            private bool m_bShortCutsRegistered;

			public ShortcutUserControl()
			{
				ParentWindow = Utils.FindAnchestor<ChromelessShortCutWindow>( this);
                m_bShortCutsRegistered = false;
			}

            ~ShortcutUserControl()
            {
                this.RemoveShortCuts();
                this.ParentWindow = null;
                this.m_bShortCutsRegistered = false;
            }

            /// <summary>
            /// The ancestor lookup is retried first, because it may have found nothing at
            /// construction. The flag then stops doInitShortCuts from registering twice until
            /// RemoveShortCuts clears it.
            /// </summary>
            public void InitShortCuts()
            {
                if (ParentWindow == null)
                {
                    ParentWindow = Utils.FindAnchestor<ChromelessShortCutWindow>(this);
                }

                if (m_bShortCutsRegistered)
                    return;

                doInitShortCuts();
                m_bShortCutsRegistered = true;
            }

		    protected virtual void doInitShortCuts()
		    {
		    }
            
            public void RemoveShortCuts()
            {
                var c = ParentWindow;
                if (c != null)
                {
                    c.RemoveShortCutsOfObject(this);
                }

                this.m_bShortCutsRegistered = false;
            }

            /// <summary>
            /// Returns false for a null gesture, a null or empty command, no parent window, or a
            /// refusal by the window.
            /// </summary>
            protected bool AddShortCut(KeyGesture Gesture, string sCommand, string sDescription)
            {
                if( Gesture == null || string.IsNullOrEmpty( sCommand)) return false;
				if( ParentWindow == null) ParentWindow = Utils.FindAnchestor<ChromelessShortCutWindow>( this);
				var c = ParentWindow;
				return c != null && c.AddShortCut( this, Gesture, sCommand, sDescription, doExecuteShortCut);
			}

            protected bool isRegisteredShortCutCommand(string sCommand)
            {
                var c = ParentWindow;
                return c != null && c.IsRegisteredShortCut(sCommand);
            }
            
            protected virtual bool doExecuteShortCut(string sCommand)
		    {
				return false;
		    }
        }
	}
}
