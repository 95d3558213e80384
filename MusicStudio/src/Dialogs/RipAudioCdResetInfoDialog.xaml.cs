/*
 * Lets the user choose which parts of the rip session to reset (selected tracks, CD information,
 * cover image) and remembers those choices per project type. Settings are stored under keys built
 * from the current project's ID plus a dot, so each project type keeps its own set. The
 * constructor loads the stored values through AppInfo.ValueStore, the bound properties carry the
 * user's edits, and the CanClose handler writes them back only when the dialog is confirmed.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Dialogs
{
	public partial class RipAudioCdResetInfoDialog : NotifyPropertyChangedDialog
	{
		#region Private member vars

		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		private bool m_bResetSelectedTracks = true;
		private bool m_bResetCdInformation = true;
		/// <summary>
		/// The field starts as true, but the constructor overwrites it with the stored value, which
		/// defaults to false.
		/// </summary>
		private bool m_bResetCoverImage = true;

		string m_sRegSettingBaseName = "";
		#endregion

		#region Construction and Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public RipAudioCdResetInfoDialog(Window owner)
		{
			InitializeComponent();

			this.Owner = owner;

			// Example: a project whose ID is "Rip" produces keys starting with "Rip." followed by
			// the constant name.
			m_sRegSettingBaseName = AppInfo.Project.ID + ".";

			this.ResetSelectedTracks = AppInfo.ValueStore.LoadBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_SelectedTracks, true);
			this.ResetCdInformation = AppInfo.ValueStore.LoadBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_CdInfo, true);
			this.ResetCoverImage = AppInfo.ValueStore.LoadBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_CoverImage, false);

			CanClose +=new BaseDialog.BaseDialogCanCloseHandler(RipAudioCdResetInfoDialog_CanClose);

			this.DataContext = this;
		}

		#endregion

		#region Public properties

		/// <value>ResetSelectedTracks</value>
		public bool ResetSelectedTracks
		{
			get { return m_bResetSelectedTracks; }
			set
			{
				m_bResetSelectedTracks = value;
				firePropertyChanged("ResetSelectedTracks");
			}
		}

		/// <value>ResetCdInformation</value>
		public bool ResetCdInformation
		{
			get { return m_bResetCdInformation; }
			set
			{
				m_bResetCdInformation = value;
				firePropertyChanged("ResetCdInformation");
			}
		}

		/// <value>ResetCoverImage</value>
		public bool ResetCoverImage
		{
			get { return m_bResetCoverImage; }
			set
			{
				m_bResetCoverImage = value;
				firePropertyChanged("ResetCoverImage");
			}
		}

		#endregion
		#region Private member functions
		/// <summary>
		/// Confirmed closes save all three flags and log them; aborted closes keep the previously
		/// stored values. Both paths return true, so this handler never blocks closing.
		/// </summary>
		private bool RipAudioCdResetInfoDialog_CanClose(bool bIsAborted)
		{
			if(!bIsAborted)
			{
				AppInfo.ValueStore.StoreBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_SelectedTracks, this.ResetSelectedTracks);
				AppInfo.ValueStore.StoreBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_CdInfo, this.ResetCdInformation);
				AppInfo.ValueStore.StoreBool(m_sRegSettingBaseName + Constants.Registry_ResetCDInformation_CoverImage, this.ResetCoverImage);

				log.Info("Closing RipAudioCdResetInfoDialog - Reset: Tracks=" + this.ResetSelectedTracks.ToString() +
																				", CdInfo=" + this.ResetCdInformation.ToString() +
																				", Cover=" + this.ResetCoverImage.ToString());
			}
			return true;
		}
		#endregion
	}
}
