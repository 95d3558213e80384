using System;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Ash_Lang2.Interop;
using Adav2.Interop;
using MusicStudio.Classes;
using Common;
using Peru;
using LangID2.Interop;

namespace MusicStudio.Classes.Projects
{
	using Common;
	using MusicStudio.Classes.Worker;
	
	/// <summary>
	/// Represents a "Copy Audio CD" project.
	/// </summary>
	public class CopyAudioCDProject : BurnProjectBase, ISelectedSourceDrive, ISelectedDrive, ISelectedCodec, IOutputFormat, IAlbumInformation
	{
        #region Fields
        bool isCompilation;
        private AdavDrive m_selectedSourceDrive;
        private Peru.Uri m_selectedFolder;
        
        private string albumName = "";
        private string artist = "";
        private string genre = "";
        private string year = "";
        private string discnumber = "";
        #endregion
        
        
		#region Constructor
		/// <summary>
		/// Initialize the component.
		/// </summary>
		public CopyAudioCDProject() : base()
		{
			AreTracksBuffered = false;
			canReorderTracks = false;
			TrackListViewItemStyle = Application.Current.Resources["MusicStudio.Style.TrackListViewItem.RipAudioCd"] as Style;
			editFileTags = false;
			m_bExcludeDrivesOfSourceTracks = false;
			EjectSourceDiscAfterReading = true;
		}
		#endregion
		
		
		#region Public overridden methods
		public override void CleanUp()
		{
			// clean up base data.
			base.CleanUp();
			
			// delete buffered files and remove buffer.
			if (m_selectedFolder != null)
			{
				// The buffer folder is deleted only if it holds files, and the Uri is disposed in
				// either case; the field is then nulled so SelectedFolder creates a new temp
				// folder on next access.
				if (!m_selectedFolder.IsEmpty)
				{
					Peru.System.DeleteNonEmptyFolder(m_selectedFolder);
				}
				m_selectedFolder.Dispose();
			}
			m_selectedFolder = null;
			AreTracksBuffered = false;

			//release selected source drive.
			if (SelectedSourceDrive != null) {
				SelectedSourceDrive.UnLock();
			}
			// Assigning null through the property also clears the drive's IsSelected flag in the
			// GUI.
			SelectedSourceDrive = null;
		}
		#endregion
		
		#region Public Overridden Properties
		public override string ID
		{
			get { return "copyaudiocd"; }
		}
		
		/// <summary>
		/// Usually for every page of the wizard, a single worker is "created". That worker
		/// executes everything necessary for the project type. In this case, the
		/// CopyAudioCDWorker is created on the first call, performing the ripping and writing
		/// it in a buffer folder. On the second call (second page) the worker burns the
		/// wave files in the buffer folder instead of prepating the data.
		/// </summary>
		public bool AreTracksBuffered
		{
			get;
			set;
		}
		#endregion
		
		#region Public Overridden Methods
		/// <summary>
		/// AreTracksBuffered picks the worker's action. While false the worker rips into the buffer
		/// folder, once true it burns the buffered wave files. Going back to the source drive page
		/// resets it to false.
		/// </summary>
		public override IWorker CreateWorker()
		{
			// en la primera pagina se crea un worker para grabar la información.
			// esto implica la lectura del disco y el guardado en la carpeta de
			// débito.
			if (AreTracksBuffered == false) {
				return new CopyAudioCDWorker(this, CopyAudioCDWorker.CopyWorkerAction.RipTracks);
			}
			// en la segunda página, el worker simplemente coge los wav en la carpeta de débito
			// y los escribe en un CD.
			return new CopyAudioCDWorker(this, CopyAudioCDWorker.CopyWorkerAction.BurnCd);
		}
		
		public override bool CanLeavePage(bool nextPage, IWizardPage page)
		{
			// Going back is always allowed; the drive and disc checks below run only when moving
			// forward.
			if (nextPage == false) {
				return true;
			}
			
			// del InputPage hacia adelante siempre hay que comprobar todo.
			if (base.CanLeavePage(nextPage, page) == false) {
				return false;
			}
			
			// del InputPage hacia adelante, la unidad de origen debe ser un disco audio
			// o mixto.
			var driveSelectionPage = page as DriveSelectionPage;
			// The mode of the drive page tells source from target: READ requires an audio or mixed
			// disc in the source drive, WRITE requires a CD-R in the target drive.
			if (driveSelectionPage != null && driveSelectionPage.Mode == Types.DriveType.READ) {
				if (AdavHelper.IsProjectSourceDriveAnAudioCd(true) == false) {
					return false;
				}
			}
			
			// en caso de una unidad de salida (DriveSelectionPage), la unidad
			// debe de no ser de solo lectura y el disco debe ser CD-R.
			if (driveSelectionPage != null && driveSelectionPage.Mode == Types.DriveType.WRITE) {
				if (AdavHelper.IsProjectTargetDriveDiscTypeCdR() == false) {
					return false;
				}
			}
			
			return true;
		}
		
		public override void OnEnterPage(bool nextPage, IWizardPage page)
		{
			base	.OnEnterPage(nextPage, page);
			
			// Any lock taken when leaving the source page is released first, so a drive never
			// stays locked while the user is choosing again.
			// The menu's copy chain uses the rip page as its source (READ) page.
			if (page is DriveSelectionPage || page is RipAudioCDPage) 
			{
				// release drive.
				if (SelectedSourceDrive != null)
				{
					SelectedSourceDrive.UnLock();
				}
				
				Types.DriveType driveMode = (page is DriveSelectionPage) ? ((DriveSelectionPage)page).Mode : Types.DriveType.READ;
				
                // set mode for all input and output drives.
				foreach (var drive in Drives) {
					drive.SpeedTypeToRead = driveMode;
					drive.TriggerReload(false);
				}
				
				// adapt project if the input drive changes the mode.
				if (driveMode == Types.DriveType.READ) 
				{
				    // if user goes "back" to the input drive selection page, the project does no longer
				    // keep it's tracks buffered.
				    AreTracksBuffered = false;
				    
				    // Stepping back to the source page drops the ripped files, so the next forward
				    // pass rips the disc again.
				    if (Peru.System.FolderExists(SelectedFolder)) {
				        Peru.System.DeleteNonEmptyFolder(SelectedFolder);
				    }
				}
			}
		}
		
		public override void OnLeavePage(bool nextPage, IWizardPage page)
		{
			base.OnLeavePage(nextPage, page);
			
			// The source drive is locked only when moving forward off the READ page; CleanUp and
			// re-entering the drive page unlock it.
			if ((page is RipAudioCDPage || (page is DriveSelectionPage && ((DriveSelectionPage)page).Mode == Types.DriveType.READ)) && nextPage) {
				// When leaving the InputDriveSelection page we want the selected drive to be locked. 
				if (SelectedSourceDrive != null) {
					SelectedSourceDrive.Lock();
				}
			}
		}
		
		/// <summary>
		/// A target drive must hold a CD-R or CD-RW, a source drive an audio or mixed mode disc.
		/// </summary>
		public override bool IsDriveOk(object driveToCheck, Types.DriveType driveMode)
		{
			var drive = driveToCheck as AdavDrive;
			// A drive without a disc is rejected in both modes.
			if (drive == null || !drive.HasDisc) {
				return false;
			}
			
			if (driveMode == Types.DriveType.WRITE) {
				if (base.IsDriveOk(driveToCheck, driveMode) == false) {
					return false;
				}
				// Only CD-R and CD-RW pass as targets, after the base checks have passed.
				if (drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CdR && drive.Disc.MediumType != Adav2.Interop.Types.MediumType.CdRw) {
					return false;
				}
			}
			else {
				if (drive.Disc == null) {
					return false;
				}
				if (!(drive.Disc is AudioCDDisc) && !(drive.Disc is MixedModeDisc)) {
					return false;
				}
			}
			
			return true;
		}
		#endregion
		
		#region Disc Properties
		/// <summary>
		/// Audio CDs have no disc title.
		/// </summary>
		public override string DiscTitle
		{
			get { return ""; }
			set { }
		}
		
		/// <summary>
		/// Size needed for the selected tracks, including the pauses between tracks.
		/// </summary>
		public override long DesiredSize
		{
			get {
				double seconds = 0;
				foreach (MusicTrack track in Tracks) {
					if (track.IsChecked) {
						seconds += track.Length;
						// Each selected track adds a 2 second pause only when trackPause is set;
						// unselected tracks add nothing, so an empty selection still yields the 10
						// second base.
						if (trackPause) {
							seconds += 2;
						}
					}
				}
				// Worked number: 10 s of lead-in is added, then 44100 Hz x 2 channels x 2 bytes
				// gives raw PCM bytes, scaled by 2048/2353 to data bytes. For 60 s that is 70 x
				// 176400 = 12348000, times 2048 / 2353, about 10747420. The multiplication by
				// 2048L is done in long after the cast, so the double only holds the raw byte
				// count.
				return (long)((seconds + 10) * 44100 * 2 * 2) * 2048L / 2353L;
			}
		}
		
		public override object TracklistDescription
		{
			get { return null; }
		}
		#endregion
		
		#region Public Properties
		/// <summary>
		/// Retrieves the "input" drive.
		/// This property hides the base property "SelectedDrive" that manages the selected "output" drive.
		/// </summary>
		public AdavDrive SelectedSourceDrive {
			get {
				return m_selectedSourceDrive;
			}
			set {
				// Setting the same drive again raises no change notification and leaves the
				// selection flags untouched.
				if (m_selectedSourceDrive == value) {
					return;
				}
				
				// de-select previous drive in GUI.
				if (m_selectedSourceDrive != null) {
					m_selectedSourceDrive.IsSelected = false;
				}
				
				// set drive.
				m_selectedSourceDrive = value;
				
				// select new drive in GUI.
				if (m_selectedSourceDrive != null) {
					m_selectedSourceDrive.IsSelected = true;
				}
				
				OnPropertyChanged("SelectedSourceDrive");
			}
		}
		
		public bool EjectSourceDiscAfterReading {
			get;
			set;
		}
		#endregion
		
		#region Public Overridden Methods
		/// <summary>
		/// Nothing is loaded or stored; the buffer folder is always a temp folder and album data is
		/// not persisted.
		/// </summary>
		public override void Load(string baseID)
		{
			// no persistent data required.
		}
		
		public override void Store(string baseID)
		{
			// no persistent data required.
		} // Store()
		#endregion
		
		#region Album Information
		public string AlbumName
		{
			get { return albumName; }
			set { 
				albumName = value;
				OnPropertyChanged("AlbumName");
			}
		}
		
		public string Artist
		{
			get { return artist; }
			set { 
				artist = value;
				OnPropertyChanged("Artist");
			}
		}
		
		public string Genre
		{
			get { return genre; }
			set { 
				genre = value;
				OnPropertyChanged("Genre");
			}
		}
		
		public string Year
		{
			get { return year; }
			set { 
				year = value;
				OnPropertyChanged("Year");
			}
		}
		
		public string DiscNumber
		{
			get { return discnumber; }
			set { 
				discnumber = value;
				OnPropertyChanged("DiscNumber");
			}
		}
		
		public bool IsCompilation
		{
			get { return isCompilation; }
			set { isCompilation = value; OnPropertyChanged("IsCompilation"); }
		}
		
		/// <summary>
		/// Resets all settable fields back to "all disc" properties.
		/// </summary>
		public void Reset()
		{
			AlbumName = "";
			Artist = "";
			Genre = "";
			Year = "";
		}
		#endregion
		
		#region Codec
		// En este proyecto hay que usar un Codec, pero aún no determinado.
		// El proyecto tiene que usar un codec que depende de
        // la información del disco. Aquí devuelvo uno genérico.
		public ICodec Codec
		{
			get {
				// A fresh WAV codec at 44100 Hz, 2 channels, 2 bytes per sample is built on each
				// read; the setter ignores assigned values.
				ICodec codec = CodecFactory.FindCodecByName("WAV");
				codec.SampleRate = 44100;
				codec.Channels = 2;
				codec.BytesPerSample = 2;
				return codec;
			}
			set { 
			}
		}
		#endregion
		#region IOutputFormat Implementation
		/// <summary>
		/// This is always "%TRACK%" for Audio CDs.
		/// </summary>
		public string OutputFormat
		{
			get { return "%TRACK%"; }
		}
		
		/// <summary>
		/// No format available to the user.
		/// </summary>
		public string OutputFileFormat
		{
			get { return ""; /* no custom format avail. */ }
			set { }
		}
		
		/// <summary>
		/// The CopyAudioCDProject does not support subfolders.
		/// </summary>
		public string CustomSubfolder { get { return ""; } set { }}
		public bool HasOnlyOneCustomSubFolder { get { return false; } set { }}
		public bool CreateSubfolder { get { return false; } set { }}
		
		public Peru.Uri SelectedFolder {
			get {
				if (m_selectedFolder == null) {
					// The temp folder is created lazily on first access and kept until CleanUp.
					m_selectedFolder = Peru.System.CreateTempFolder(Codeman.ApplicationNameNoSpace, ID);
				}
				return m_selectedFolder;
			}
		}
		
		/// <summary>
		/// The buffer folder can not be changed.
		/// </summary>
		public bool SetSelectedFolder(string newFolderPathOrUri)
		{
			return false;
		}
		
		public void updateHasOnlyOneCustomSubFolder()
		{
		}
		
		public bool DisplayOuputFolderOnResultPage
		{
			get { return false; }
		}
		#endregion
	}
}
