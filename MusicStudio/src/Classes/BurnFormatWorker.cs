/*
 * Converts each track of a burn project when needed, queues the results into a data-disc project,
 * optionally erases the disc, and then writes it. Execute runs these phases in that order.
 * trackConverter_Progress scales conversion progress into the lower half of the reported range,
 * and writer_ProgressCallback puts eraser and writer progress into the upper half. Both callbacks
 * share the cb delegate and the Aborted flag, and trackConverter_Progress also reads the
 * trackIndex counter that Execute advances. A user abort during erasing or writing ends Execute
 * quietly, while other disc errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Common;
using MusicStudio.Interfaces;
using Peru;
using System.Runtime.InteropServices;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes
{
    class BurnFormatWorker : IWorker
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        
        private Adav2.Interop.DiscWriter writer;
        private BurnFormatProject project;
        /// <summary>
        /// Number of tracks converted so far. Execute increments it after each conversion, and
        /// trackConverter_Progress passes it with trackCount into the overall progress calculation.
        /// </summary>
        private int trackIndex;
        private int trackCount;
        /// <summary>
        /// Set only while the eraser runs, so writer_ProgressCallback labels WRITING actions as
        /// erasing instead of burning.
        /// </summary>
        private bool eraseDisc;
	private Adav2.Interop.EraseProject eraserProject;
        private Adav2.Interop.DiscEraser eraser;
	/// <summary>
	/// Collects each track's source URI and target name during Execute, before the writer burns the
	/// disc.
	/// </summary>
	private MusicStudio.Interop.Classes.DataDiscProject dataProject = new MusicStudio.Interop.Classes.DataDiscProject();
	/// <summary>
	/// Copied from the project in the constructor; when true, tracks are queued unconverted even if
	/// a codec is selected.
	/// </summary>
	private bool isMixedMode;

        public BurnFormatWorker(BurnFormatProject project)
        {
            isMixedMode = project.IsMixedMode;
            this.project = project;
            this.trackCount = project.Tracks.Count;
        }

        /// <summary>
        /// Maps an eraser or writer action to a progress type and localized text, and reports
        /// progress as 0.5 + progress / 2. Progress from 0 to 1 therefore fills 0.5 to 1; for
        /// example, 0.4 is reported as 0.7. A NaN value is logged and reported as 0.5. The
        /// subscriber's return value is handed back to the eraser or writer; with no subscriber the
        /// method returns true.
        /// </summary>
        private bool writer_ProgressCallback(Adav2.Interop.Types.Actions action, double progress)
        {
            if (cb != null)
            {
                // An action not matched below, such as UNKNOWN, keeps this type together with the
                // generic wait text.
                Types.ProgressType type = Types.ProgressType.UNKNOWN;
                String text = Lang._("MusicStudio.burnaudiocdworker.progresstext.please_wait", "Please wait...");
                if (action == Adav2.Interop.Types.Actions.BUFFERING)
                {
                    type = Types.ProgressType.BUFFERING;
                    text = Lang._("MusicStudio.burnaudiocdworker.progresstext.buffering", "Buffering...");
                }
                else if (action == Adav2.Interop.Types.Actions.WRITING && this.eraseDisc)
                {
                    type = Types.ProgressType.ERASEDISC;
                    text = Lang._("MusicStudio.burnaudiocdworker.progresstext.erasedisc", "Erasing Disc...");
                }
                else if (action == Adav2.Interop.Types.Actions.WRITING && this.eraseDisc == false)
                {
                    type = Types.ProgressType.BURNAUDIOCD;
                    text = Lang._("MusicStudio.burnaudiocdworker.progresstext.burnaudiofiles", "Burning Audio Files...");
                }

                if (!System.Double.IsNaN(progress))
                {
                    return cb(type, text, 0.5 + progress / 2);
                }

                log.Warning("writer_ProgressCallback: parameter 'progress' of type double is 'NaN'");
                return cb(type, text, 0.5);
            }


            return true;
        }

        public void Execute()
        {
            // Requires the current project to implement ISelectedCodec. A null codec means tracks
            // are queued without conversion.
            ICodec codec = ((AppInfo.Project as ISelectedCodec).Codec);
            foreach (MusicTrack track in this.project.Tracks)
            {
                // Checked once per track, so an abort takes effect between tracks; during a
                // conversion the flag is seen through trackConverter_Progress.
                if (this.Aborted) return;

                // convert the audio-file if codec was selected...
                // in mixed_burn mode, we do not convert, because the player can do this
                if (this.isMixedMode == false && codec != null)
                {
                    String file_extension = codec.FileExtension[0];

                    // generate temporary filename
                    Peru.Uri tempFileUri = Peru.System.CreateTempFile("ms", file_extension);

                    // Filename template for the generator: the placeholder followed by the codec's
                    // first extension, so the target name carries the new extension.
                    String tmpName = "%FILENAME%" + codec.FileExtension[0];

                    // first: generate filename
                    track.TargetFilename = FilenameGenerator.Generate(track, tmpName);

                    // convert audio-frames
                    TrackConverter converter = new TrackConverter(track, codec, Utils.PeruUriToSystemUri(tempFileUri), true, false);
                    // The temporary URI has already been turned into a System.Uri for the
                    // converter, so the original URI object is released here.
                    tempFileUri.Dispose();
                    converter.Progress += trackConverter_Progress;
                    converter.Execute();
                    // Incremented after the conversion, so while the n-th track converts, the
                    // progress calculation sees n-1 finished tracks.
                    this.trackIndex++;


                    // write tag for the converted file
                    TrackFileTag fileTag = new TrackFileTag(converter.Track, converter.Track.TempSourceURI);
                    fileTag.Store();
                    fileTag.Dispose();
                }
                else
                {
                    // Without conversion, the target name is derived from the track's own
                    // filename.
                    track.TargetFilename = FilenameGenerator.Generate(track, track.Filename);
                }

		    	System.Uri sourceUri = track.SourceURI;
		    	if (track.TempSourceURI != null) //if there is a converted temp file: we use it
		    	{
		    		sourceUri = track.TempSourceURI;
		    	}
                // Each track is added here, converted or not; the disc is written only after the
                // loop has finished.
                this.dataProject.AddFileFromAudioSource(sourceUri, track.FullTargetFilename);
            }

            // An abort during the last conversion stops here, before any erasing or writing.
            if (this.Aborted) return;

            // erase disc, if wanted...
            if (this.project.Erase)
            {
                try
                {
                    // Set before the eraser starts, so its progress reports are labeled as
                    // erasing.
                    this.eraseDisc = true;
                    this.eraserProject = new Adav2.Interop.EraseProject();
                    this.eraserProject.SetDestDisc(project.SelectedDrive.Disc);
                    this.eraser = new Adav2.Interop.DiscEraser(this.eraserProject);
                    this.eraser.ProgressCallback += new Adav2.Interop.Types.ProgressCallbackHandler(this.writer_ProgressCallback);
                    this.eraser.OpenTray = false;
                    this.eraser.Erase();
                }
                catch (Adav2.Interop.ADAVException e)
                {
                    // A user abort while erasing is logged, and the method returns without
                    // attempting the write.
                    if (e.ErrorCode == Adav2.Interop.Types.Results.ASPI_E_ABORTED)
                    {
                        log.Info("BurnFormatWorker - Erasing: aborted by user");
                        return;
                    }
                    else
                    {
                        log.Exception(e);
                        log.Info(Adav2.Interop.ADAV.LogText);
                        throw; // pass this exception to the higher layer! (the ADAV-Exception is already translated in the DiscWriter-Interop-class!!)
                    }
                }

                // Reports UNKNOWN with 0, which shows the wait text at 0.5 and marks the end of
                // erasing before writing starts.
                this.writer_ProgressCallback(Adav2.Interop.Types.Actions.UNKNOWN, 0);
                
                // Cleared so that the writer's WRITING reports are labeled as burning.
                this.eraseDisc = false;

                // reload disc attributes (very important otherwise cdtext can not be written!
                this.project.SelectedDrive.Reload();
            }

	        try
	        {
		        // Title, target disc and speed are applied to the data project, and the writer is
		        // built from it only after all tracks were added.
		        this.dataProject.VirtualDisc.Title = project.DiscTitle;
		        this.dataProject.SetDestDisc(project.SelectedDrive.Disc);
		        this.dataProject.SetWriteSpeed(project.SelectedSpeed.Speed, project.SelectedSpeed.DriveSpeedUnits);
		        this.writer = new Adav2.Interop.DiscWriter(this.dataProject);
		        this.writer.ProgressCallback += new Adav2.Interop.Types.ProgressCallbackHandler(this.writer_ProgressCallback);
		        this.writer.Write();
	        }
	        catch (Adav2.Interop.ADAVException e)
	        {
	        	// A user abort is only logged, so Execute returns normally; a capacity error or any
	        	// other disc error is logged and rethrown.
	        	if (e.ErrorCode == Adav2.Interop.Types.Results.VRD_E_CAPACITY) { //there is not enough space on the destination disc
		            log.Warning("BurnFormatWorker - There is not enough space on the destination disc. PLease remove one or more files.");
		            throw;
	        	} else if (e.ErrorCode == Adav2.Interop.Types.Results.ASPI_E_ABORTED)
	            {
	            	log.Info("BurnFormatWorker - Writing: aborted by user");
	            }
	            else
	            {
	            	log.Exception(e);
	                log.Info(Adav2.Interop.ADAV.LogText);
	                throw; // pass this exception to the higher layer! (the ADAV-Exception is already translated in the DiscWriter-Interop-class!!)
	            }
	        }
        }

        /// <summary>
        /// Reports conversion progress as RIPAUDIOCD and halves the overall value from
        /// Utils.calculateAllProgress, so conversion fills the lower half below the writer's upper
        /// half. The subscriber's return value is ignored; the converter continues only while
        /// Aborted is false.
        /// </summary>
        private bool trackConverter_Progress(Types.ProgressType progressType, string progressText, double progress)
        {
            if (cb != null)
            {
                cb(Types.ProgressType.RIPAUDIOCD, progressText, Utils.calculateAllProgress(progress, this.trackIndex, this.trackCount) / 2);
                return this.Aborted == false;
            }

            return true;
        }

        /// <summary>
        /// Set from outside to stop the work; read between tracks in Execute and inside
        /// trackConverter_Progress.
        /// </summary>
        public bool Aborted
        {
            get;
            set;
        }

        /// <summary>
        /// Combined delegate of all Progress subscribers; invoking it returns the last subscriber's
        /// result.
        /// </summary>
        private MusicStudio.Types.ProgressHandler cb;

        public event Types.ProgressHandler Progress
        {
            add
            {
                cb = (MusicStudio.Types.ProgressHandler)Delegate.Combine(cb, value);
            }
            remove
            {
                cb = (MusicStudio.Types.ProgressHandler)Delegate.Remove(cb, value);
            }
        }
    }
  
}
