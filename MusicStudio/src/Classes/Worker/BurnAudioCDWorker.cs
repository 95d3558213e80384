/*
 * Burns the checked tracks of a project onto an audio CD, optionally erasing the disc first.
 * DoExecute checks the project through its drive and track interfaces. It then builds an audio
 * disc project from the tracks and hands it to AdavHelper. While the run lasts,
 * writer_ProgressCallback is registered on AdavHelper and turns burn progress into worker progress
 * events. The eraseDisc flag is shared between the two methods. It is true only while the erase
 * call runs, so the callback and the error handling can tell erasing from writing.
 */
using System;
using Adav2.Interop;
using Adav2.Interop.Types;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;

namespace MusicStudio.Classes.Worker
{
    /// <summary>
    /// Handles the burning of audio cds
    /// </summary>
    public class BurnAudioCDWorker : WorkerBase
    {
        /// <summary>
        /// Logging proc
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Audio disc project to burn
        /// </summary>
        private MusicStudio.Interop.Classes.AudioCDDiscProject audioProject;

        /// <summary>
        /// Project for the Executer
        /// </summary>        
        private IProject project;

        /// <summary>
        /// Indicates, if we erase or write at the moment
        /// </summary>
        private bool eraseDisc = false;

        /// <summary>
        /// Track pause seconds
        /// </summary>
        private double trackPauseSeconds = 2.0; // default value

        /// <summary>
        /// Constructor
        /// </summary>
        public BurnAudioCDWorker( IProject project )
        {
            // A project that is not a BurnAudioCDProject, including null, keeps the 2.0-second
            // default pause. A null project is only rejected later, in DoExecute.
            this.project = project;
            if ( project != null && project is BurnAudioCDProject )
            {
                this.trackPauseSeconds = ( (BurnAudioCDProject)project ).TrackPauseSeconds;
            }
        }

        /// <summary>
        /// Callback function to handle writing and buffering progress
        /// </summary>
        private bool writer_ProgressCallback( Actions action, double progress )
        {
            // With no listener nothing is reported, but the abort state below is still returned on
            // every call.
            if ( this.HasProgressListener() == true ) // check if we have any listener
            {
                // set the defaults
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                // Actions other than buffering and writing keep UNKNOWN and this generic text.
                string progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

                // Fill Possible ProgressType Cases
                if ( action == Actions.A_WRITING_BUFFERING )
                {
                    progressType = Types.ProgressType.BUFFERING;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if ( action == Actions.A_WRITING && this.eraseDisc == true  )
                {
                    // A_WRITING is reported as ERASEDISC while the erase call is running and as
                    // BURNAUDIOCD otherwise. Only the flag set in DoExecute decides which.
                    progressType = Types.ProgressType.ERASEDISC;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if ( action == Actions.A_WRITING && this.eraseDisc == false )
                {
                    progressType = Types.ProgressType.BURNAUDIOCD;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiocd", "Burning Audio CD...");
                }

                if ( !double.IsNaN( progress ) )
                {
                    this.fireProgress( progressType, progressText, progress );
                }
                else                
                {
                    log.Warning( "writer_ProgressCallback: parameter 'progress' of type double is 'NaN'" );
                    // A NaN progress is logged and sent as 0.0, so listeners never receive NaN.
                    this.fireProgress( progressType, progressText, 0.0 );
                }
            }

            // Returns false once the worker is aborted, handing the abort state back to the
            // caller.
            return !this.Aborted;
        }

        /// <summary>
        /// Doing the work in here
        /// </summary>
        protected override void DoExecute()
        {
            // Cleared before the checks below. Those checks throw before the try block is entered,
            // so its finally block does not run for them.
            this.audioProject = null;

            // Cast Project to ISelectedTargetDrive and IMusicTracks and check them
            ISelectedTargetDrive driverProject = this.project as ISelectedTargetDrive;
            // The project must implement both interfaces. A failed cast or a missing target drive
            // throws before any disc operation starts.
            IMusicTracks trackProject = this.project as IMusicTracks;
            if ( driverProject == null )
            {
                throw new ArgumentNullException( "BurnAudioCDWorker - driveProject = null" );
            }
            if ( trackProject == null )
            {
                throw new ArgumentNullException( "BurnAudioCDWorker - trackProject = null" );
            }
            if ( driverProject.SelectedTargetDrive == null )
            {
                throw new ArgumentNullException( "BurnAudioCDWorker - selected drive = null" );
            }

            // The callback is assigned on the AdavHelper class, not on an instance, so it is
            // shared. The finally block resets it to null so later operations no longer call into
            // this worker.
            AdavHelper.BurnProgressCallback = this.writer_ProgressCallback;
            try
            {
                if ( driverProject.Erase == true )
                {
                    // Erase & Reload Disc
                    log.Info( "BurnAudioCDWorker - Erasing: start" );
                    // Set before the erase call, so progress is reported as ERASEDISC and an
                    // exception from the erase is logged as an erasing error.
                    this.eraseDisc = true;
                    AdavHelper.EraseAndReloadDisc( driverProject.SelectedTargetDrive.BaseDrive );

                    // update the project, as it may be old!
                    this.eraseDisc = false;
                    if ( driverProject.SelectedTargetDrive == null )
                    {
                        throw new ArgumentNullException( "BurnAudioCDWorker - Writing: selected drive = null" );
                    }
                    if ( driverProject.SelectedTargetDrive.Disc == null )
                    {
                        throw new ArgumentNullException( "BurnAudioCDWorker - Writing: disc = null" );
                    }
                }

                // Create Audio Project
                this.audioProject = new MusicStudio.Interop.Classes.AudioCDDiscProject();

                // check, if we have got a writemode
                BurnProjectBase burnAudioCDProject = this.project as BurnProjectBase; // this code is shared between Audio CD and Format CD, so we need to check
                if ( burnAudioCDProject != null )
                {
                    // WriteMode is copied only when the project derives from BurnProjectBase.
                    // Otherwise the audio project keeps its own default.
                    this.audioProject.WriteMode = burnAudioCDProject.ProjectWriteMode;

                    // we need to make sure that our pause setting is ignored, if we are in CD-DA mode
                    if ( burnAudioCDProject.ProjectWriteMode == WriteModes.WRITEMODE_CDDA )
                    {
                        // In CD-DA mode every track is added with a 0.0 pause. This assigns the
                        // field itself, so the value also stays 0.0 for the rest of this
                        // instance's life.
                        trackPauseSeconds = 0.0;
                    }
                }

                // adding audio sources
                int trackIndex = 0;
                foreach ( MusicTrack thisMusicTrack in trackProject.Tracks )
                {
                    // Only tracks marked as checked are burned.
                    if ( thisMusicTrack.IsChecked == false )
                    {
                        // ignore track
                        continue;
                    }

                    // A track whose audio source is not IsOk is skipped without logging and
                    // without being counted in trackIndex.
                    MusicStudio.Interop.Classes.AudioSource thisAudioSource = Utils.CreateAudioSourceFromMusicTrack( thisMusicTrack, 44100, 2, 2, false );
                    if ( thisAudioSource.IsOk )
                    {
                        this.audioProject.AddTrack( thisAudioSource, trackPauseSeconds );
                        trackIndex++;
                    }
                }

                // We got our project!
                // Start writing
                log.Info( "BurnAudioCDWorker - Writing: start" );
                // The project itself is passed as the drive source, together with the assembled
                // audio project.
                AdavHelper.BurnProjectToTargetDisc( this.audioProject, driverProject );
            }
            catch ( ADAVException adavEx )
            {
                // error or aborted writing?
                if ( adavEx.ErrorCode == Results.E_ABORTED )
                {
                    // An abort only logs which phase was stopped. The exception is swallowed and
                    // DoExecute returns normally.
                    if ( this.eraseDisc == true )
                    {
                        log.Info( "BurnAudioCDWorker - Erasing: aborted by user" );
                    }
                    else
                    {
                        log.Info( "BurnAudioCDWorker - Writing: aborted by user" );
                    }
                }
                else
                {
                    // what did happen?
                    if ( this.eraseDisc == true )
                    {
                        log.Info( "BurnAudioCDWorker - Erasing exception" );
                    }
                    else
                    {
                        log.Info( "BurnAudioCDWorker - Writing exception" );
                    }

                    // Other engine errors are logged with the engine's log text, turned into a
                    // user message and rethrown unchanged. Exceptions of any other type skip this
                    // handling and propagate directly.
                    log.Exception( adavEx );
                    log.Info( ADAV.LogText );
                    this.LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException( adavEx, ADAV.LogText );
                    throw;
                }
            }
            finally
            {
                // Runs on success, abort and rethrow alike. The null check covers an erase that
                // failed before the audio project was created.
                if ( this.audioProject != null )
                {
                    this.audioProject.Dispose();
                }
                this.audioProject = null;

                AdavHelper.BurnProgressCallback = null;
            }
        }
    }
}
