/*
 * Holds the settings and state for a wizard project that mixes several music tracks into one
 * output file, in a plain mode or an "intelligent" mode that matches track tempos. The constructor
 * picks defaults by mode, Load and Store persist settings under keys built from a base ID, and the
 * extended settings dialog writes its values back. When beat analysis is on,
 * updateTrackSpeedValues recomputes the average BPM and each track's speed factor after beat
 * loading, on entering the file page, and on removals or resets, and sets error and warning flags.
 * CanLeavePage and ShowTrackListBpmWarning turn those flags into message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Ash_Lang2.Interop;
using Common;
using MusicStudio.Classes;
using MusicStudio.Classes.Worker;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;
using MusicStudio.Pages;

namespace MusicStudio.Classes.Projects
{
    public class TrackMixerProject
        : MusicTracksProject
        , ISelectedCodec
        , ISelectedFilename
        , IExtendedProjectSettings
        , IBpmTrackList
    {
        /// <summary>
        /// Tolerance passed to Utils.IsDoubleEqual when a track's speed factor is compared with
        /// 1.0, and shown as a percentage in the warning text.
        /// </summary>
        private static double TRACKMIX_WARNING_SPEED_LIMIT = 0.15; //15%

        private bool m_bDoFirstFadeIn;
        private bool m_bDoLastFadeOut;
        /// <summary>
        /// Compared with MusicTrack.Length in OnTrackLoaded, so it is in the same unit as track
        /// lengths.
        /// </summary>
        private double m_fFadeDuration;
        /// <summary>
        /// Starts at 30 and is lowered to the length of any shorter loaded track; the setter also
        /// keeps FadeDuration at or below it.
        /// </summary>
        private double m_fMaxFadeDuration;
        private bool m_bDoIntelligentMix;
        /// <summary>
        /// Average BPM over all tracks, exposed as ListSpeedBpm; it stays 0.0 until
        /// updateTrackSpeedValues computes it.
        /// </summary>
        private double m_fTrackListBeatsPerMinute;
        private bool m_bDoCreateCueSheet;

        /// <summary>
        /// Owned by this project: it is disposed when replaced in SetSelectedFolder and in CleanUp.
        /// </summary>
        private Peru.Uri m_selectedFolder;

        public TrackMixerProject( bool bDoIntelligentMix )
        {
            canReorderTracks = true;
            m_fTrackListBeatsPerMinute = 0.0;
            HasTrackListBpmError = false;
            HasTrackBpmLoadError = false;
            HasTrackListBpmWarning = false;
            // Must be set before the next two lines, because they read m_bDoIntelligentMix.
            DoIntelligentMix = bDoIntelligentMix;
            DoAdjustTrackSpeeds = m_bDoIntelligentMix;
            // The cue sheet defaults on only in intelligent mode and only when the feature flag
            // allows cue sheets.
            DoCreateCueSheet = m_bDoIntelligentMix && AppInfo.Features.EnableCueSheetPlaylists;
            UseRecommendedTrackTimes = false;
            m_bDoFirstFadeIn = false;
            m_bDoLastFadeOut = false;
            if( bDoIntelligentMix )
            {
                m_fFadeDuration = 5.0;
                // updateTrackSpeedValues returns at once unless this flag is true, so this line is
                // what enables BPM checks for an intelligent mix.
                doAnayzeBeatsOnAddFiles = true;
            }
            else
            {
                m_fFadeDuration = 10.0;
            }
            // Upper bound before any track is loaded; OnTrackLoaded lowers it.
            m_fMaxFadeDuration = 30.0;
            AllowShuffleTracks = true;
        }

        public override string ID
        {
            get
            {
                // Each mode gets its own ID.
                if ( m_bDoIntelligentMix )
                {
                    return "trackmixer_advanced";
                }
                return "trackmixer";
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // The null check lets CleanUp run again after the folder has already been released.
            if( ( m_selectedFolder != null ) )
            {
                m_selectedFolder.Dispose();
            }
            m_selectedFolder = null;
            Codec = null;
        }

        public override bool CanLeavePage( bool nextPage, IWizardPage page )
        {
            if( !base.CanLeavePage( nextPage, page ) )
            {
                return false;
            }
            // Only a forward move out of SelectFilesPage in intelligent mode is checked; going
            // back, other pages and plain mode are never blocked here.
            if( DoIntelligentMix && nextPage && ( page is SelectFilesPage ) )
            {
                // A non-null bpmWorker means beat detection is still running, so leaving is
                // refused until every track has a BPM value.
                if( bpmWorker != null )
                {
                    MusicStudioMessagebox.ShowMessage( 
                        owner: AppInfo.MainWindow, 
                        sCaption: Lang._( "MusicStudio.Messages.Information.Caption", "Information" ),
                        sMessage: Lang._( "MusicStudio.Classes.TrackMixerProject.Message.WaitForBeatDetection.text", "Determining song tempo (BPM). Please wait until all titles show a BPM value." ),  
                        bShowAbortButton: false
                        );
                    return false;
                }
                // Passing true adds an abort choice to the warning. A BPM load error or an
                // out-of-range speed always blocks, while a plain speed warning lets the user
                // choose whether to continue.
                return displayBpmErrorAndWarningIfNeeded( true );
            }
            return true;
        }

        public override void OnEnterPage( bool nextPage, IWizardPage page )
        {
            base.OnEnterPage( nextPage, page );
            // Recomputes on entering the file page forward, so the flags match the current track
            // list.
            if( DoIntelligentMix && nextPage && ( page is SelectFilesPage ) )
            {
                updateTrackSpeedValues();
            }
        }

        public override IWorker CreateWorker()
        {
            return new TrackMixerWorker( this );
        }

        /// <summary>
        /// Clamps MaxFadeDuration to the minimum of its value and each loaded track's length.
        /// Example: with FadeDuration 10, loading an 8-long track sets MaxFadeDuration to 8, and
        /// its setter lowers FadeDuration to 8.
        /// </summary>
        protected override bool OnTrackLoaded( MusicTrack track )
        {
            if( base.OnTrackLoaded( track ) )
            {
                if( MaxFadeDuration > track.Length )
                {
                    MaxFadeDuration = track.Length;
                }

                return true;
            }
            return false;
        }

        protected override void notifyLoadingBeatValuesHasChanged()
        {
            // Recomputes first, so the values are already current when the base notification runs.
            updateTrackSpeedValues();
            base.notifyLoadingBeatValuesHasChanged();
        }

        protected override void tracks_CollectionChanged( 
            object sender, 
            NotifyCollectionChangedEventArgs e 
            )
        {
            base.tracks_CollectionChanged( sender, e );
            // While beats are loading the tracks have no final BPM, and the recompute is left to
            // the beat-loading notification.
            if( ! IsLoadingBeatValues )
            {
                // Only removals and replacements that carry old items, and resets, trigger a
                // recompute here; Add and Move do not.
                if( ( e.Action == NotifyCollectionChangedAction.Remove ) || 
                    ( e.Action == NotifyCollectionChangedAction.Replace ) )
                {
                    if( e.OldItems.Count > 0 )
                    {
                        updateTrackSpeedValues();
                    }
                }
                if( e.Action == NotifyCollectionChangedAction.Reset )
                {
                    updateTrackSpeedValues();
                }
            }
        }

        #region Properties

        public bool DoIntelligentMix
        {
            get
            {
                return m_bDoIntelligentMix;
            }
            set
            {
                // Returns early when the value is unchanged, so change events only fire on a real
                // change.
                if( m_bDoIntelligentMix == value )
                {
                    return;
                }
                m_bDoIntelligentMix = value;
                OnPropertyChanged( "DoIntelligentMix" );
                // Also notifies the properties whose values or visibility depend on the mode.
                OnPropertyChanged( "DoDisplayTrackListBpms" );
                OnPropertyChanged( "ListSpeedBpm" );
                OnPropertyChanged( "DoDisplayTrackListBpmWarning" );
            }
        }

        public bool DoFirstFadeIn
        {
            get
            {
                return m_bDoFirstFadeIn;
            }
            set
            {
                // This setter raises PropertyChanged even when the value is unchanged.
                m_bDoFirstFadeIn = value;
                OnPropertyChanged( "DoFirstFadeIn" );
            }
        }

        public bool DoLastFadeOut
        {
            get
            {
                return m_bDoLastFadeOut;
            }
            set
            {
                if( m_bDoLastFadeOut == value )
                {
                    return;
                }
                m_bDoLastFadeOut = value;
                OnPropertyChanged( "DoLastFadeOut" );
            }
        }

        public double FadeDuration
        {
            get
            {
                return m_fFadeDuration;
            }
            set
            {
                m_fFadeDuration = value;
                OnPropertyChanged( "FadeDuration" );
            }
        }

        public double MaxFadeDuration
        {
            get
            {
                return m_fMaxFadeDuration;
            }
            // Lowering the maximum also lowers FadeDuration when needed. Example: FadeDuration 10
            // and a new maximum of 8 set FadeDuration to 8, which raises its own notification
            // before this one.
            set
            {
                m_fMaxFadeDuration = value;
                if( FadeDuration > m_fMaxFadeDuration )
                {
                    FadeDuration = m_fMaxFadeDuration;
                }
                OnPropertyChanged( "MaxFadeDuration" );
            }
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public string Filename
        {
            get;
            set;
        }

        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
        }

        /// <summary>
        /// Accepts a path or a URI string, disposes the old folder first and always returns true.
        /// </summary>
        public bool SetSelectedFolder( string newFolderPathOrUri )
        {
            if( m_selectedFolder != null )
            {
                m_selectedFolder.Dispose();
            }
            m_selectedFolder = Utils.PeruUriFromString( newFolderPathOrUri, false );
            return true;
        }

        #endregion Properties

        #region Functions

        public override object TracklistDescription
        {
            get
            {
                return Lang._( "MusicStudio.classes.TrackMixerProject.TracklistDescription", "Please add files to your track mix" );
            }
        }

        /// <summary>
        /// Each key is built by replacing "%SETTING%" in baseID with a setting name.
        /// </summary>
        public override void Load( string baseID )
        {
            // Invalid filename characters in the stored or localized default name are replaced
            // with "_".
            Filename = Peru.System.FixInvalidCharsInFilename(
                AppInfo.ValueStore.LoadString( 
                    baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Format ), 
                    Lang._( "MusicStudio.Classes.TrackMixerProject.DefaultFilename", "My new Trackmix" )
                ), "_" );
            string outputPath = AppInfo.ValueStore.LoadString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ), "" );
            SetSelectedFolder( outputPath );
            if( AppInfo.Features.EnableCueSheetPlaylists )
            {
                // The stored cue sheet flag is read only when the feature is enabled, and its
                // default follows the mode.
                DoCreateCueSheet = AppInfo.ValueStore.LoadBool( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_DoCreateCueSheet ), m_bDoIntelligentMix );
            }
            // Fade defaults match the constructor's (5 for intelligent mode, 10 otherwise), and
            // the speed adjustment flag is only read in intelligent mode, with a default of true.
            if( DoIntelligentMix )
            {
                DoAdjustTrackSpeeds = AppInfo.ValueStore.LoadBool( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_AdjustTrackSpeeds ), true );
                FadeDuration = AppInfo.ValueStore.LoadDouble( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_FadeDuration ), 5.0 );
            }
            else
            {
                FadeDuration = AppInfo.ValueStore.LoadDouble( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_FadeDuration ), 10.0 );
            }
        }

        public override void Store( string baseID )
        {
            AppInfo.ValueStore.StoreString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Format ), Filename );
            // A null or empty folder is stored as an empty string, so the next Load gets "".
            if( ( SelectedFolder != null ) && ( !SelectedFolder.IsEmpty ) )
            {
                AppInfo.ValueStore.StoreString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ), SelectedFolder.ToString() );
            }
            else
            {
                AppInfo.ValueStore.StoreString( baseID.Replace( "%SETTING%", Constants.Registry_Output_Setting_Path ), "" );
            }
            if( AppInfo.Features.EnableCueSheetPlaylists )
            {
                AppInfo.ValueStore.StoreBool( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_DoCreateCueSheet ), DoCreateCueSheet );
            }
            // Fade duration is written in both modes, while the speed adjustment flag is written
            // only in intelligent mode, as Load reads it.
            AppInfo.ValueStore.StoreDouble( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_FadeDuration ), FadeDuration );
            if( DoIntelligentMix )
            {
                AppInfo.ValueStore.StoreBool( baseID.Replace( "%SETTING%", Constants.Registry_TrackMixer_Setting_AdjustTrackSpeeds ), DoAdjustTrackSpeeds );
            }
        }

        public bool HasExtendedSettings
        {
            get
            {
                return true;
            }
        }

        public void ShowExtendedSettingsDialog()
        {
            TrackMixerExtendedSettingsDialog dlg = new TrackMixerExtendedSettingsDialog( AppInfo.MainWindow, this );
            // Values are copied back only when HandleShowModal returns true; otherwise every
            // setting stays as it was.
            if( dlg.HandleShowModal() )
            {
                FadeDuration = dlg.FadeDuration;
                DoFirstFadeIn = dlg.DoFirstFadeIn;
                DoLastFadeOut = dlg.DoLastFadeOut;
                // The same feature and mode gating as Load and Store applies to the cue sheet and
                // speed adjustment values.
                if( AppInfo.Features.EnableCueSheetPlaylists )
                {
                    DoCreateCueSheet = dlg.DoCreateCueSheet;
                }
                if( DoIntelligentMix )
                {
                    DoAdjustTrackSpeeds = dlg.DoAdjustTrackSpeeds;
                }
            }
            dlg = null;
        }

        #endregion Functions

        #region HandleBPM

        /// <summary>
        /// Computes the average BPM of all tracks, then checks each track's speed factor against it
        /// and sets the three flags. Their notifications are raised at the end, so bound views and
        /// DoDisplayTrackListBpmWarning update together.
        /// </summary>
        private void updateTrackSpeedValues()
        {
            if( !doAnayzeBeatsOnAddFiles )
            {
                return;
            }
            // While beats are loading, every value is cleared and announced, so no stale warning
            // stays visible.
            if( IsLoadingBeatValues )
            {
                m_fTrackListBeatsPerMinute = 0.0;
                HasTrackListBpmError = false;
                HasTrackBpmLoadError = false;
                HasTrackListBpmWarning = false;
                OnPropertyChanged( "ListSpeedBpm" );
                OnPropertyChanged( "HasTrackListBpmError" );
                OnPropertyChanged( "HasTrackBpmLoadError" );
                OnPropertyChanged( "HasTrackListBpmWarning" );
                OnPropertyChanged( "DoDisplayTrackListBpmWarning" );
                return;
            }
            m_fTrackListBeatsPerMinute = 0.0;
            HasTrackListBpmError = false;
            HasTrackBpmLoadError = false;
            HasTrackListBpmWarning = false;
            // With no tracks the average stays 0.0 and all flags stay false.
            if( Tracks.Count > 0 )
            {
                for( int i = 0; i < Tracks.Count; i++ )
                {
                    // Beat loading has ended at this point, so any track still marked as loading
                    // is cleared.
                    if( Tracks[i].IsLoadingBeats && ( !IsLoadingBeatValues ) )
                    {
                        Tracks[i].IsLoadingBeats = false;
                    }
                    // Tracks with a BPM of 0 are included in the sum. Example: 120, 130 and 0 give
                    // an average of 250 / 3 ≈ 83.33.
                    m_fTrackListBeatsPerMinute = m_fTrackListBeatsPerMinute + Tracks[i].BeatsPerMinute;
                }
                m_fTrackListBeatsPerMinute /= (double)Tracks.Count;
                for( int i = 0; i < Tracks.Count; i++ )
                {
                    // A track without a positive BPM sets the load error and stops the loop, so
                    // later tracks keep their previous speed factors.
                    if( Tracks[i].BeatsPerMinute <= 0.0 )
                    {
                        HasTrackBpmLoadError = true;
                        break;
                    }
                    Tracks[i].updateSpeedFactor( m_fTrackListBeatsPerMinute );
                    double fSpeed = Tracks[i].SpeedFactor;
                    // A speed factor outside the allowed pitch range is an error and also stops
                    // the loop.
                    if( ( fSpeed < Constants.MIN_ALLOWED_PITCH_FACTOR ) || ( fSpeed > Constants.MAX_ALLOWED_PITCH_FACTOR ) )
                    {
                        HasTrackListBpmError = true;
                        break;
                    }
                    // A factor within range but farther from 1.0 than the tolerance only sets the
                    // warning, and the loop goes on to the remaining tracks.
                    if( !Utils.IsDoubleEqual( fSpeed, 1.0, TRACKMIX_WARNING_SPEED_LIMIT ) )
                    {
                        HasTrackListBpmWarning = true;
                    }
                }
            }
            OnPropertyChanged( "ListSpeedBpm" );
            OnPropertyChanged( "HasTrackListBpmError" );
            OnPropertyChanged( "HasTrackBpmLoadError" );
            OnPropertyChanged( "HasTrackListBpmWarning" );
            OnPropertyChanged( "DoDisplayTrackListBpmWarning" );
        }

        /// <summary>
        /// Tracks the mode; the DoIntelligentMix setter raises its change notification.
        /// </summary>
        public bool DoDisplayTrackListBpms
        {
            get
            {
                return DoIntelligentMix;
            }
        }
        
        public double ListSpeedBpm
        {
            get
            {
                return m_fTrackListBeatsPerMinute;
            }
        }

        public bool HasTrackListBpmWarning { get; private set; }

        public bool HasTrackListBpmError { get; private set; }

        public bool HasTrackBpmLoadError { get; private set; }

        /// <summary>
        /// Hidden while beats load; otherwise true when any of the three BPM flags is set.
        /// </summary>
        public bool DoDisplayTrackListBpmWarning
        {
            get
            {
                return ( ! IsLoadingBeatValues ) && ( HasTrackBpmLoadError || HasTrackListBpmError || HasTrackListBpmWarning );
            }
        }

        public void ShowTrackListBpmWarning()
        {
            // Shows the message without an abort button; the result is ignored.
            displayBpmErrorAndWarningIfNeeded( false );
        }

        /// <summary>
        /// Shows at most one message, checked in order: load error, then range error, then warning.
        /// Both errors return false. A warning returns false only when an abort choice was offered
        /// and the message box returns false; otherwise the result is true, as it is when no flag
        /// is set.
        /// </summary>
        private bool displayBpmErrorAndWarningIfNeeded( bool bDisplayWarningAbort )
        {
            if( HasTrackBpmLoadError )
            {
                string msg = Lang._(
                               "MusicStudio.Classes.TrackMixerProject.Message.TrackBpmLoadingError.text",
                               "Could not detect the tempo (BPM) of at least one track. Please delete all tracks without a BPM value and re-add them again."
                               );
                MusicStudioMessagebox.ShowMessage(
                    owner: AppInfo.MainWindow,
                    sCaption: Lang._( "MusicStudio.Messages.Information.Caption", "Information" ),
                    sMessage: msg,
                    bShowAbortButton: false
                    );
                return false;
            }
            if( HasTrackListBpmError )
            {
                string msg = Lang._(
                                 "MusicStudio.Classes.TrackMixerProject.Message.SpeedFactorError.text",
                                 "One or more tracks falls outside the acceptable tempo range as determined by the average tempo of your selected tracks. Please try to use tracks with a similar tempo (BPM) in your compilation."
                                 );
                MusicStudioMessagebox.ShowMessage(
                    owner: AppInfo.MainWindow,
                    sCaption: Lang._( "MusicStudio.Messages.Information.Caption", "Information" ),
                    sMessage: msg,
                    bShowAbortButton: false
                    );
                return false;
            }
            if( HasTrackListBpmWarning )
            {
                string msg = Lang._(
                                 "MusicStudio.Classes.TrackMixerProject.Message.SpeedFactorWarning.text",
                                 "One or more tracks is %SPEED_LIMIT% % slower/faster than the average speed of your selected songs. It is recommended to use tracks with a similar tempo (BPM) in your compilation to avoid an unnatural sound."
                                 );
                if( bDisplayWarningAbort )
                {
                    msg = msg + "\n" + Lang._(
                                           "MusicStudio.Error.AskForContinue.Caption",
                                           "Do you want to continue?"
                                           );
                }
                // Example: 0.15 × 100 is truncated by the int cast to 15, and the "0.0#" format
                // turns it into "15.0" with the culture's decimal separator.
                msg = msg.Replace( "%SPEED_LIMIT%", string.Format( "{0:0.0#}", (int)(TRACKMIX_WARNING_SPEED_LIMIT*100.0) ) );
                bool retVal = MusicStudioMessagebox.ShowMessage(
                    owner: AppInfo.MainWindow,
                    sCaption: Lang._( "MusicStudio.Messages.Information.Caption", "Information" ),
                    sMessage: msg,
                    bShowAbortButton: bDisplayWarningAbort
                    );
                if( ( bDisplayWarningAbort ) && ( !retVal ) )
                {
                    return false;
                }
                return true;
            }
            return true;
        }
        #endregion HandleBPM

        #region IBpmTrackList implementation
        /// <summary>
        /// Plain auto properties that raise no change notification.
        /// </summary>
        public bool DoAdjustTrackSpeeds { get; set; }

        public bool UseRecommendedTrackTimes { get; set; }
        #endregion IBpmTrackList implementation

        /// <summary>
        /// Raises a notification only when the value actually changes.
        /// </summary>
        public bool DoCreateCueSheet
        {
            get
            {
                return m_bDoCreateCueSheet;
            }
            set
            {
                if( m_bDoCreateCueSheet == value )
                {
                    return;
                }
                m_bDoCreateCueSheet = value;
                OnPropertyChanged( "DoCreateCueSheet" );
            }
        }

        /// <summary>
        /// Always true for this project.
        /// </summary>
        public bool DisplayOuputFolderOnResultPage
        {
            get
            {
                return true;
            }
        }

    }
}
