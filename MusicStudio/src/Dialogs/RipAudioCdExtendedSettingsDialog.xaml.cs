/*
 * Edits the rip project's disc-eject and playlist options: the constructor copies the project's
 * current values into the dialog's bound properties and controls, and the CanClose handler
 * validates the input and writes it back into the same project object. The list of playlist types
 * comes from PlaylistExtensionFactory and is bound through DataContext, so it must exist before
 * the XAML bindings read it. The project reference is shared by both steps and may be null, in
 * which case the controls keep their defaults and nothing is written back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using MusicStudio.Classes;
using MusicStudio.Interfaces;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Dialogs
{
	public partial class RipAudioCdExtendedSettingsDialog : NotifyPropertyChangedDialog
	{
		#region Private member vars

		private static readonly ILog log                             = LogfileManager.Instance.GetCurrentClassLogger();

		private MusicStudio.Classes.Projects.RipAudioCDProject              m_project			  = null;
		private bool                                                        m_bEjectDisc          = true;
		private bool                                                        m_bDoCreatePlaylist   = true;
		/// <summary>
		/// Built once in the constructor and exposed through Playlists for binding; the combo box
		/// index chosen in the constructor indexes into this list.
		/// </summary>
		private ObservableCollection<IExtension>                            m_aPlaylists          = null; 
		#endregion

		#region Private member functions

		~RipAudioCdExtendedSettingsDialog()
		{
			// The list is passed as an argument rather than read inside the lambda, so the queued
			// call clears the collection that was current when the finalizer ran.
			Dispatcher.BeginInvoke((Action<ObservableCollection<IExtension>>)((aPlaylists) =>
			{
				if (aPlaylists != null)
					aPlaylists.Clear();

				aPlaylists = null;
			}), m_aPlaylists);
		}

		/// <summary>
		/// Runs when the dialog is about to close. Validation comes before the abort check, so with
		/// playlist creation enabled, a missing type or file name produces a message and a false
		/// result even for an abort.
		/// </summary>
		private bool RipAudioCdExtendedSettingsDialog_CanClose(bool bIsAborted)
		{
			if(this.DoCreatePlaylist)
			{
				if (this.playlistType.SelectedItem == null)
				{
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						Ash_Lang2.Interop.Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
						Ash_Lang2.Interop.Lang.@_("MusicStudio.RipAudioCdExtendedSettingsDialog.Error.EnterPlylistType", "Please select the playlist type to be created."),
						false);
					// The dialog is activated first so that moving focus to the control can take
					// effect.
					this.Focus();
					this.playlistType.Focus();

					return false;
				}

				if ((this.playlistFileName.Text == null) || (this.playlistFileName.Text.Length < 1))
				{
					MusicStudioMessagebox.ShowMessage(
						AppInfo.MainWindow,
						Ash_Lang2.Interop.Lang.@_("MusicStudio.Messages.Information.Caption", "Information"),
						Ash_Lang2.Interop.Lang.@_("MusicStudio.RipAudioCdExtendedSettingsDialog.Error.EnterPlylistFileName", "Please enter a filename for the playlist."),
						false);
					this.Focus();
					this.playlistFileName.Focus();

					return false;
				}
			}

			// An aborted close that passes validation leaves the project untouched.
			if (bIsAborted)
				return true;

			if (this.m_project != null)
			{
				m_project.EjectSourceDiscAfterReading = this.EjectDisc;
				m_project.DoCreatePlaylist            = this.DoCreatePlaylist;
				m_project.PlaylistFileName            = this.playlistFileName.Text;

 				// SelectedValue is expected to hold one of the IExtension items from Playlists.
 				m_project.PlaylistExtension           = (IExtension)this.playlistType.SelectedValue;
			}

			return true;
		}

		#endregion

		#region Public properties

		/// <value>EjectDisc</value>
		public bool EjectDisc
		{
			get { return m_bEjectDisc; }
			set
			{
				m_bEjectDisc = value;
				firePropertyChanged("EjectDisc"); 
			}
		}

		/// <value>DoCreatePlaylist</value>
		public bool DoCreatePlaylist
		{
			get { return m_bDoCreatePlaylist; }
			set
			{
				m_bDoCreatePlaylist = value;
				firePropertyChanged("DoCreatePlaylist"); 
			}
		}

		/// <value>Playlists</value>
		public ObservableCollection<IExtension> Playlists
		{
			get { return m_aPlaylists; }
		}

		#endregion

		#region Construction and Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public RipAudioCdExtendedSettingsDialog(Window owner, MusicStudio.Classes.Projects.RipAudioCDProject baseProject)
		{
			// The project may be null; then the settings keep their field defaults and the
			// first-selection logic below is skipped.
			InitializeComponent();

			this.Owner = owner;

			m_project = baseProject;

			CanClose +=new BaseDialog.BaseDialogCanCloseHandler(RipAudioCdExtendedSettingsDialog_CanClose);

			m_aPlaylists = PlaylistExtensionFactory.CreateObservableExtensionList();
			
			this.DataContext = this;

			if (m_project != null)
			{
				this.EjectDisc           = m_project.EjectSourceDiscAfterReading;
				this.DoCreatePlaylist    = m_project.DoCreatePlaylist;

				// Falls back to index 0 when the project has no extension or no list entry has the
				// same Name, so the first playlist type is preselected.
				int dwIndex = 0;
				if (m_project.PlaylistExtension != null)
				{
					for (int i = 0; i < m_aPlaylists.Count; i++)
					{
						if (m_aPlaylists[i].Name == m_project.PlaylistExtension.Name)
						{
							dwIndex = i;
							break;
						}
					}
				}
				this.playlistType.SelectedIndex = dwIndex;

				string sTemp = (m_project.PlaylistFileName != null) ? m_project.PlaylistFileName : "";
				if (sTemp.Length >0)
				{
					// The project stores the file name with its extension, but the text box shows
					// it without. With FileExtension ".m3u", "party.m3u" becomes "party";
					// String.Replace removes every occurrence of the extension, not only a
					// trailing one.
					sTemp =sTemp.Replace(m_aPlaylists[dwIndex].FileExtension, "");
				}
				this.playlistFileName.Text = sTemp;
			}
		}

		#endregion

	}
}
