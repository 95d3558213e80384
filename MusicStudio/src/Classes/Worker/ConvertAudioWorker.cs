/*
 * Converts each track of a ConvertAudioProject to the project's codec. The result is written to
 * the selected folder or, when none is set, next to the source file. DoExecute handles the tracks
 * in turn: it builds the target name, runs a TrackConverter with AudioConvertCallbackFunc as its
 * progress callback, writes tags and optionally replaces the original file. currentTargetFile and
 * trackIndex are set before each conversion, so the callback can name the current file and compute
 * overall progress. Per-file errors go into FailedFiles, and the user decides whether to continue.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Peru;
using String = System.String;
using MusicStudio.Classes.Projects;
using MusicStudio.Interop;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using System.IO;
using Ash_Lang2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MusicStudio.Classes.Worker
{
    public class ConvertAudioWorker : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private ConvertAudioProject project;

        private String currentTargetFile = "";
        /// <summary>
        /// Created once in the constructor and handed to each converter. It is also called directly
        /// in the error path to mark a failed track as finished.
        /// </summary>
        private MusicStudio.Interop.Classes.AudioEncoder.AudioEncoderCallback progressCallback;
        private int trackCount = 0;
        /// <summary>
        /// Set to -1 so the increment at the top of the loop makes the first track 0.
        /// </summary>
        private int trackIndex = -1;

        public ConvertAudioWorker( ConvertAudioProject project )
            : base()
        {
            this.DoThrowExceptionsOnExecute = false; // we need to do some specific error handling            
            this.project = project;
            this.progressCallback = this.AudioConvertCallbackFunc;

            if ( project != null )
            {
                // Counted once here; tracks added later are not included in overall progress.
                this.trackCount = project.Tracks.Count;
            }
        }

        protected override void DoExecute()
        {
            if ( this.project == null )
            {
                throw new ArgumentNullException( "ConvertAudioWorker - project = null" );
            }

            // The codec is checked before the loop, so each track can take its first
            // FileExtension.
            if ( this.project.Codec == null )
            {
                throw new ArgumentNullException( "ConvertAudioWorker - codec = null" );
            }
                        
            foreach ( MusicTrack thisMusicTrack in this.project.Tracks )
            {
                // Incremented before the abort check, so it matches the track being converted when
                // the callback fires.
                trackIndex++;
                if ( this.Aborted == true )
                {
                    return;
                }

                // generate filename
                this.currentTargetFile = FilenameGenerator.Generate( thisMusicTrack, this.project.OutputFormat ) + this.project.Codec.FileExtension[ 0 ];

                // generate targetfile URI
                Peru.Uri targetURI = Utils.ClonePeruUri( this.project.SelectedFolder );
                // An empty or missing selected folder sends the converted file to the source
                // file's parent folder.
                if ( targetURI == null || targetURI.IsEmpty == true )
                {
                    targetURI = thisMusicTrack.SourceURI.ParentFolderURI;
                }
                Peru.Uri targetCompleteURI = FilenameGenerator.GenerateTargetUri( targetURI, this.currentTargetFile, true, null );
                if ( targetURI != null )
                {
                    // The folder URI is disposed once the complete target URI has been built from
                    // it.
                    targetURI.Dispose();
                }
                targetURI = null;

                // Convert Track
                try
                {
                    TrackConverter converter = new TrackConverter( thisMusicTrack, this.project.Codec, targetCompleteURI, false );
                    converter.ConvertCallback = this.progressCallback;
                    converter.Execute();
                }
                catch ( MusicStudioInteropException mex )
                {
                    // An interop error is recorded in LastError and LastErrorUserMessage, but the
                    // track is not skipped. Execution goes on to the abort check, the tags and
                    // DoneFiles. This catch has to come before the general one, because C#
                    // requires the more specific type first.
                    log.Exception( mex );
                    this.LastError = mex;
                    this.LastErrorUserMessage = mex.Message;
                }
                catch ( Exception ex )
                {
                    // sometimes, it happens that handles to the file are still unclosed
                    // so collect the garbage explicitly
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    
                    log.Info( "ConvertAudioWorker - Error while converting" );
                    log.Exception( ex );

                    if ( this.progressCallback != null )
                    {
                        // Reports progress 1 for stream 0, so overall progress moves past the
                        // failed track.
                        this.progressCallback( 1, 0 ); // updates progress for UI
                    }
                    // The failed source is recorded, and any partly written target is deleted.
                    this.FailedFiles.Add( thisMusicTrack.SourceURI.ToString() );

                    if ( Peru.System.FileExists( targetCompleteURI ) )
                    {
                        Peru.System.DeleteFile( targetCompleteURI );
                    }

                    this.LastError = ex;
                    this.LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.ConvertAudioWorker", "Could not convert all files. Please check the Log for details." );
                    // No question is asked once the worker is aborted. The track is simply
                    // skipped, and the next iteration returns.
                    if ( this.Aborted == false )
                    {
                        String continueQuestion = "";
                        // Access-denied and missing-file errors get their own wording. Any other
                        // error puts the exception message into %ERROR%.
                        if ( ex is System.UnauthorizedAccessException )
                        {
                            continueQuestion = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.UnauthorizedAccessException", "Could not convert the file '%FILENAME%', because the access was denied.\nContinue with the remaining files?" );
                        }
                        else if ( ex is System.IO.FileNotFoundException )
                        {
                            continueQuestion = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.FileNotFoundException", "Could not convert the file '%FILENAME%', because it is missing.\nContinue with the remaining files?" );
                        }
                        else
                        {
                            continueQuestion = Lang._("MusicStudio.ContinueOnErrorQuestion.ConvertAudioWorker.GeneralException", "Could not convert the file '%FILENAME%', because the system reported the error:\n%ERROR%\nContinue with the remaining files?" );
                            continueQuestion = continueQuestion.Replace( "%ERROR%", ex.Message );
                        }
                        continueQuestion = continueQuestion.Replace( "%FILENAME%", thisMusicTrack.SourceURI.Filename );
                        // Declining rethrows the original exception, which leaves DoExecute after
                        // the finally block's collection. Accepting moves on to the next track.
                        if ( this.DoAskForContinue( continueQuestion + "\n", 30, true ) == false )
                        {
                            throw;
                        }
                    }

                    targetCompleteURI.Dispose();
                    continue;
                }
                finally
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // check for aborted before tag storage
                if ( this.Aborted == true )
                {
                    // remove file
                    if ( Peru.System.FileExists( targetCompleteURI ) )
                    {
                        Peru.System.DeleteFile( targetCompleteURI );
                    }
                    if ( targetCompleteURI != null )
                    {
                        targetCompleteURI.Dispose();
                    }
                    targetCompleteURI = null;
                    continue;
                }

                // Tag
                if ( FileTag.AreSupported( this.currentTargetFile ) )
                {
                    // Tagging is tried only when the target name's format supports tags. A tag
                    // failure marks the track as failed and skips it, but leaves the converted
                    // file in place.
                    TrackFileTag fileTagStorage = null;
                    try
                    {
                        fileTagStorage = new TrackFileTag( thisMusicTrack, targetCompleteURI );
                        fileTagStorage.Store( true );
                        fileTagStorage.Dispose();
                        fileTagStorage = null;
                    }
                    catch ( Exception ex )
                    {
                        log.Info( "ConvertAudioWorker - Error while writing file tags" );
                        log.Exception( ex );
                        this.FailedFiles.Add( thisMusicTrack.SourceURI.ToString() );
                        this.LogFileContent += "Could not write file tags: " + ex.Message + Environment.NewLine;
                        targetCompleteURI.Dispose();
                        continue;
                    }
                    finally
                    {
                        if ( fileTagStorage != null )
                        {
                            fileTagStorage.Dispose();
                        }
                        fileTagStorage = null;
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }                
                
                // Now check, if the original file must be removed
                if ( this.project.DeleteOriginalFiles == true )
                {
                    // Originals are removed only when the target differs from the source, compared
                    // as URI strings, so converting in place keeps the file. The original goes to
                    // the recycle bin rather than being deleted outright.
                    if ( thisMusicTrack.SourceURI.ToString() != targetCompleteURI.ToString() )
                    {
                        // the encoded file must differ from the input uri to be able to delete the input file
                        if (Peru.System.FileExists(thisMusicTrack.SourceURI))
                        {
                            Peru.System.DeleteFileToRecycleBin( thisMusicTrack.SourceURI );
                        }
                        // The track now points at the converted file, so DoneFiles records the new
                        // target URI. Without deletion, DoneFiles records the source URI.
                        thisMusicTrack.SourceURI = targetCompleteURI;
                        // Ownership passes to the track, so it is not disposed below.
                        targetCompleteURI = null;
                    }
                }

                if ( targetCompleteURI != null )
                {
                    targetCompleteURI.Dispose();
                }
                targetCompleteURI = null;
                DoneFiles.Add( thisMusicTrack.SourceURI.ToString() );
            }
        }

        private bool AudioConvertCallbackFunc( double progress, int streamIndex )
        {
            if ( this.HasProgressListener() == true ) // check if we have any listener
            {
                String progressText = Lang._("MusicStudio.trackconverting.progresstext.converting", "Converting: %TRACKNAME%" );
                progressText = progressText.Replace( "%TRACKNAME%", this.currentTargetFile );

                // NaN progress is reported as 0.0 for the current track.
                if ( double.IsNaN( progress ) )
                {
                    log.Warning( "AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'" );
                    this.fireProgress( Types.ProgressType.CONVERTING, progressText, Utils.calculateAllProgress( 0.0, this.trackIndex, this.trackCount ) );
                }
                else
                {
                    this.fireProgress( Types.ProgressType.CONVERTING, progressText, Utils.calculateAllProgress( progress, this.trackIndex, this.trackCount ) );
                }

            }

            // Returns false once aborted, handing the abort state back to the converter. With no
            // listener, this return value is the only effect.
            return !this.Aborted;
        }
    }
}
