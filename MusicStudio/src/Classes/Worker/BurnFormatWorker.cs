/*
 * Copies or encodes the tracks of a BurnFormatProject as files onto a data disc. DoExecute checks
 * the project and drive, then walks the tracks. When a codec is set and the project is not in
 * mixed mode, each track is converted into a tagged temp file; otherwise the source file is used
 * as is. Every usable file is added to a data disc project. After the loop the disc is optionally
 * erased and the project burned through AdavHelper, with writer_ProgressCallback reporting burn
 * progress. CleanUpTempTrackFiles removes converted temp files after an abort, an empty result or
 * the burn.
 */
using System;
using System.Linq;
using Adav2.Interop;
using MusicStudio.Classes;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Adav2.Interop.Types;
using System.Runtime.InteropServices;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using Peru;
using String = System.String;

namespace MusicStudio.Classes.Worker
{
    internal class BurnFormatWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private MusicStudio.Interop.Classes.DataDiscProject dataProject;
        private BurnFormatProject project;
        /// <summary>
        /// Taken at construction from the project's track count and not updated if the track list
        /// changes later.
        /// </summary>
        private int trackCount = 0;
        /// <summary>
        /// Starts at -1 because the loop increments it before each track, so the first track is
        /// index 0, the second 1, and so on.
        /// </summary>
        private int trackIndex = -1;

        /// <summary>
        /// True only while the disc is being erased, so the progress callback and the error logs
        /// can tell erasing from writing.
        /// </summary>
        private Boolean eraseDisc = false;
                
        public BurnFormatWorker( BurnFormatProject project ) : base()
        {                        
            this.project = project;
            if ( project != null )
            {
                // A null project is accepted here and only rejected in DoExecute.
                this.trackCount = project.Tracks.Count;
            }
        }

        /// <summary>
        /// Buffering maps to BUFFERING. A_WRITING maps to ERASEDISC or BURNAUDIOCD depending on
        /// eraseDisc. Any other action keeps UNKNOWN with a generic text.
        /// </summary>
        private bool writer_ProgressCallback( Actions action, double progress )
        {
            if ( this.HasProgressListener() == true ) // check if we have any listener
            {
                // set the defaults
                Types.ProgressType progressType = Types.ProgressType.UNKNOWN;
                string progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");

                // Fill Possible ProgressType Cases
                if ( action == Actions.A_WRITING_BUFFERING )
                {
                    progressType = Types.ProgressType.BUFFERING;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if ( action == Actions.A_WRITING && this.eraseDisc == true  )
                {
                    progressType = Types.ProgressType.ERASEDISC;
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if ( action == Actions.A_WRITING && this.eraseDisc == false )
                {
                    progressType = Types.ProgressType.BURNAUDIOCD;
                    // Writing reports the BURNAUDIOCD type, while the text refers to audio files.
                    progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiofiles", "Burning Audio Files...");
                }

                if ( !double.IsNaN( progress ) )
                {
                    this.fireProgress( progressType, progressText, progress );
                }
                else
                {
                    log.Warning( "writer_ProgressCallback: parameter 'progress' of type double is 'NaN'" );
                    // NaN progress is logged and replaced with 0.0.
                    this.fireProgress( progressType, progressText, 0.0 );
                }
            }

            // Returns false once aborted, whether or not a listener is attached.
            return !this.Aborted;
        }

        protected override void DoExecute()
        {            
            // All checks run before anything is created, so a failure here leaves no temp files
            // behind.
            if (project == null)
            {
                throw new ArgumentNullException("BurnFormatWorker - project = null");
            }
            // A project without tracks is rejected with ArgumentException rather than
            // ArgumentNullException.
            if (project.Tracks.Count < 1)
            {
                throw new ArgumentException("BurnFormatWorker - No files to burn");
            }

            if ( project.SelectedTargetDrive == null )
            {
                throw new ArgumentNullException( "BurnFormatWorker - target drive = null" );
            }
            // The disc must already be present before encoding starts. It is checked again after
            // an erase.
            if ( project.SelectedTargetDrive.Disc == null )
            {
                throw new ArgumentNullException( "BurnFormatWorker - target disc = null" );
            }

            // Create Data Project
            this.dataProject = new MusicStudio.Interop.Classes.DataDiscProject();
            if ( this.dataProject == null )
            {
                throw new ArgumentNullException( "BurnFormatWorker - data project = null" );
            }

            // Handle Tracks
            ICodec encoderCodec = project.Codec;
            // Encoding happens only outside mixed mode and only with a codec. For example, a
            // mixed-mode project with a codec set still burns the source files unchanged.
            bool hasToEncode = ( !project.IsMixedMode && encoderCodec != null );

            // set cancel data
            String progressText = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");
            
            // In copy mode an initial BUFFERING event at 0.0 is sent before the first track.
            if ( hasToEncode == false )
            {
                // for some reasons, the display doesn't update at this point -> force it
                trackConverter_Progress( Types.ProgressType.BUFFERING, progressText, 0.0 );
            }

            foreach ( MusicTrack musicTrack in project.Tracks )
            {
                // Incremented before the abort check, so trackIndex names the track being handled
                // whenever progress is computed.
                trackIndex++;

                // An abort seen at the top of the loop returns at once, skipping the steps after
                // the loop and the burn.
                if ( this.Aborted == true )
                {
                    return;
                }

                Peru.Uri trackTempSource;

                if ( hasToEncode == true )
                {
                    // create tempfilename
                    String tempFileExtension = encoderCodec.FileExtension[ 0 ];
                    // A temp file with the prefix "ms" and the codec's first file extension
                    // becomes the conversion target.
                    Peru.Uri tmpFileURI = Peru.System.CreateTempFile( "ms", tempFileExtension );

                    // set target filename
                    musicTrack.TargetFilename = FilenameGenerator.Generate( musicTrack, "%FILENAME%" ) + encoderCodec.FileExtension[ 0 ];

                    // convert file
                    try
                    {
                        // Conversion progress arrives through trackConverter_Progress, which
                        // scales it by the track's position.
                        TrackConverter converter = new TrackConverter( musicTrack, encoderCodec, tmpFileURI, true );
                        converter.Progress += this.trackConverter_Progress;
                        converter.Execute();
                    }
                    catch ( Exception ex )
                    {
                        // sometimes, it happens that handles to the file are still unclosed
                        // so collect the garbage explicitly
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        log.Info( "BurnFormatWorker - Error while converting" );
                        log.Exception( ex );
                        // A failed conversion is recorded by source URI and its partial temp file
                        // deleted. TempSourceURI is cleared so no temp file is picked up for this
                        // track.
                        this.FailedFiles.Add( musicTrack.SourceURI.ToString() );

                        if ( Peru.System.FileExists( tmpFileURI ) )
                        {
                            Peru.System.DeleteFile( tmpFileURI );
                        }

                        musicTrack.TempSourceURI = null;

                        String continueQuestion = "Could not convert the file '%FILENAME%' to '%FORMAT%'.";
                        continueQuestion = continueQuestion.Replace( "%FILENAME%", musicTrack.SourceURI.Filename );
                        continueQuestion = continueQuestion.Replace( "%FORMAT%", encoderCodec.Name );
                        // The untranslated message goes to LogFileContent, then the translated
                        // question is put to the user.
                        this.LogFileContent += continueQuestion;

                        continueQuestion = Lang._("MusicStudio.Error.AskForContinue.FileNotConverted.Burn", "Could not convert the file '%FILENAME%' to '%FORMAT%'.\nDo you want to continue without this file?" );
                        continueQuestion = continueQuestion.Replace( "%FILENAME%", musicTrack.SourceURI.Filename );
                        continueQuestion = continueQuestion.Replace( "%FORMAT%", encoderCodec.Name );
                        // Answering no sets Aborted and breaks out of the loop. Answering yes
                        // drops this file and moves to the next track. Either way the finally
                        // block below still runs its garbage collection.
                        if ( this.DoAskForContinue( continueQuestion, 30, true ) == false )
                        {
                            // no
                            this.Aborted = true;
                            tmpFileURI.Dispose();
                            break;
                        }
                        else
                        {
                            // yes, go on, file excluded
                            tmpFileURI.Dispose();
                            continue;
                        }

                    }
                    finally
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    
                    // track Tag
                    if ( FileTag.AreSupported( musicTrack.TargetFilename ) )
                    {
                        // Tags are written into the temp file only when the target file name's
                        // format supports them. A tag failure is noted in LogFileContent, but the
                        // track is still burned.
                        TrackFileTag fileTagStorage = null;
                        try
                        {
                            fileTagStorage = new TrackFileTag( musicTrack, tmpFileURI );
                            fileTagStorage.Store( true );
                            fileTagStorage.Dispose();
                            fileTagStorage = null;
                        }
                        catch ( Exception ex )
                        {
                            log.Info( "BurnFormatWorker - Error while writing file tags" );
                            log.Exception( ex );
                            this.LogFileContent += "Could not write file tags: " + ex.Message + Environment.NewLine;
                        }
                        finally
                        {
                            if ( fileTagStorage != null )
                            {
                                fileTagStorage.Dispose();
                            }
                            fileTagStorage = null;
                            // The temp file URI is disposed here, once tagging is finished or has
                            // failed.
                            tmpFileURI.Dispose();
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    }
                }
                else
                {
                    // In copy mode the name on disc comes from the track's own Filename, and the
                    // track is reported as fully buffered at 1.0.
                    musicTrack.TargetFilename = FilenameGenerator.Generate( musicTrack, musicTrack.Filename );
                    trackConverter_Progress( Types.ProgressType.BUFFERING, progressText, 1.0 );
                }

                // done
                this.DoneFiles.Add( musicTrack.SourceURI.ToString() );
                // The temp file is burned when one is set, otherwise the original source.
                // FullTargetFilename gives its path on the disc.
                trackTempSource = musicTrack.SourceURI;
                if ( musicTrack.TempSourceURI != null )
                {
                    trackTempSource = musicTrack.TempSourceURI;
                }
                this.dataProject.AddFileFromAudioSource( trackTempSource, musicTrack.FullTargetFilename );
            }

            // clear unused data
            MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();

            // Finalizers run after the loop, before deciding whether anything is burned.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // An abort during conversion ends here: temp files are removed and nothing is burned.
            if ( this.Aborted == true )
            {
                // we also might can cancel while converting
                this.dataProject = null;
                this.CleanUpTempTrackFiles();
                return;
            }

            // do we have any files left?
            if ( this.DoneFiles.Count < 1 )
            {
                // If every track failed or was dropped, the user gets a message and nothing is
                // burned. This is a normal return, not an exception.
                this.LastErrorUserMessage = Lang._("MusicStudio.BurnFormatWorker.NoFilesToBurn", "There are no files to burn. Please check the Log for Details." );
                this.dataProject = null;
                this.CleanUpTempTrackFiles();
                return;
            }

            BurnFormatProject burnProject = this.project;
            if (burnProject != null)
            {
                this.dataProject.WriteMode = burnProject.ProjectWriteMode;
            }

            // The disc title comes from the project.
            this.dataProject.VirtualDisc.Title = this.project.DiscTitle;

            // start CD writing
            AdavHelper.BurnProgressCallback = this.writer_ProgressCallback;
            try
            {
                // eraseDisc brackets only the erase call, so a failure there is logged as an
                // erasing error. After the reload, the drive and disc are checked again before
                // writing.
                if ( project.Erase == true )
                {
                    // Erase & Reload Disc
                    log.Info( "BurnFormatWorker - Erasing: start" );
                    this.eraseDisc = true;

                    // erase disc
                    AdavHelper.EraseAndReloadDisc( project.SelectedTargetDrive.BaseDrive );

                    // update the project, as it may be old!
                    this.eraseDisc = false;                    
                    if ( project.SelectedTargetDrive == null )
                    {
                        throw new ArgumentNullException( "BurnFormatWorker - Writing: selected drive = null" );
                    }
                    if (project.SelectedTargetDrive.Disc == null)
                    {
                        throw new ArgumentNullException( "BurnFormatWorker - Writing: disc = null" );
                    }
                }

                // Write CD-Rom / DVD
                log.Info( "BurnFormatWorker - Writing: start" );
                AdavHelper.BurnProjectToTargetDisc( this.dataProject, project );                
            }
            catch ( ADAVException pbwex )
            {
                // error or aborted writing?
                if ( pbwex.ErrorCode == Adav2.Interop.Types.Results.E_ABORTED )
                {
                    // Aborts are logged and swallowed, so DoExecute returns normally. Other engine
                    // errors are logged with the engine's log, turned into a user message and
                    // rethrown.
                    if ( this.eraseDisc == true )
                    {
                        log.Info( "BurnFormatWorker - Erasing: aborted by user" );
                    }
                    else
                    {
                        log.Info( "BurnFormatWorker - Writing: aborted by user" );
                    }
                }
                else
                {
                    // what did happen?
                    if ( this.eraseDisc == true )
                    {
                        log.Info( "BurnFormatWorker - Erasing exception" );
                    }
                    else
                    {
                        log.Info( "BurnFormatWorker - Writing exception" );
                    }

                    log.Exception( pbwex );
                    log.Info(ADAV.LogText);
                    this.LastErrorUserMessage = AdavHelper.GetUserErrorMessageForAdavException( pbwex, ADAV.LogText );
                    throw;
                }
            }
            finally
            {
                // Runs after success, abort and rethrow alike. The data project is dropped, the
                // class-wide callback cleared and the temp files removed.
                this.dataProject = null;
                AdavHelper.BurnProgressCallback = null;
                // The converted temp files are burned now (or the burn failed), so they go.
                this.CleanUpTempTrackFiles();
            }
        }

        /// <summary>
        /// The guard repeats the hasToEncode condition, so in copy mode nothing is touched. Every
        /// track's TempSourceURI is reset before the temp files are deleted, so no track keeps
        /// pointing at a deleted file.
        /// </summary>
        private void CleanUpTempTrackFiles()
        {
            // clean up
            if ( !this.project.IsMixedMode && this.project.Codec != null)
            {
                foreach ( MusicTrack t in this.project.Tracks )
                {
                    t.TempSourceURI = null;
                }
                Peru.System.DeleteAllCreatedTempFiles();
            }
        }

        /// <summary>
        /// Serves both as the converter's Progress handler and as a direct call in copy mode.
        /// Utils.calculateAllProgress combines the per-track progress with trackIndex and
        /// trackCount before it is fired. Returns false once aborted.
        /// </summary>
        private bool trackConverter_Progress( Types.ProgressType progressType, String progressText, double progress )
        {
            if ( this.HasProgressListener() == true ) // check if we have any listener
            {                
                this.fireProgress( progressType, progressText, Utils.calculateAllProgress( progress, this.trackIndex, this.trackCount ) );
            }

            return !this.Aborted;
        }
    }
}
