/*
 * Builds one continuous mix file from a project's tracks, can align the crossfades to detected
 * beats and change each track's tempo, and can then write a cue sheet and tag the result.
 * DoExecute runs in phases. An analysis pass fills one MusicTrackData per project track, and a
 * second pass turns each project track into an editor track placed on a running mix timeline. The
 * base class encodes that list, and then the cue sheet and the file tags are written. The
 * constructor splits the progress range among these phases, and AudioConvert_CallbackFunc maps
 * encoder progress into the convert share. Every per-track list is indexed in step with
 * m_project.Tracks.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using CueSheet.Interop;
using MusicStudio.Classes.Editor;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using Peru;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace MusicStudio.Classes.Worker
{
    public class TrackMixerWorker : WriteTrackListToFile
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A null project is accepted here and only rejected when DoExecute runs. The constructor
        /// splits the progress scale among the phases. Init keeps 0.1, the cue sheet takes 0.02
        /// when enabled, and analysis takes 0.02, or 0.20 when speeds are adjusted. Convert gets
        /// the remainder of 0.99. With every option on, that is 0.99 - 0.1 - 0.20 - 0.02 = 0.67;
        /// with none it is 0.89.
        /// </summary>
        public TrackMixerWorker(TrackMixerProject project) : base() // ctor with default progress handler
        {
            // Errors are not thrown out of Execute; DoExecute's rethrows are left to the base
            // worker, which reports them through its own error handling.
            DoThrowExceptionsOnExecute = false;
            m_project = project;
            if (m_project == null)
            {
                m_bDoIntelligentMix = false;
            }
            else
            {
                m_bDoIntelligentMix = m_project.DoIntelligentMix;
            }
            if (m_project != null && m_project.DoCreateCueSheet)
            {
                m_fProgressFactorCueSheet = 0.02;
            }
            if (m_bDoIntelligentMix)
            {
                m_fProgressFactorAnalyze = 0.02;
                if (m_project.DoAdjustTrackSpeeds)
                {
                    m_fProgressFactorAnalyze = 0.20;
                }
            }
            // The factors must be final before this subtraction, so these assignments have to stay
            // after the ones above.
            m_fProgressFactorConvert = 0.99 - m_fProgressFactorInit - m_fProgressFactorAnalyze - m_fProgressFactorCueSheet;
        }

        // do the real work...
        protected override void DoExecute()
        {
            if (m_project == null)
            {
                throw new System.ArgumentNullException("TrackMixerWorker - project = null");
            }

            double dFadeDuration = m_project.FadeDuration;
            List<MusicTrackData> musicTrackDataList = new List<MusicTrackData>();
            // The analysis pass runs only when intelligent mixing also asks for recommended times
            // or speed adjustment. Otherwise the else branch gives each track neutral data.
            if (m_bDoIntelligentMix && (m_project.UseRecommendedTrackTimes || m_project.DoAdjustTrackSpeeds))
            {
                if (HasProgressListener()) { fireProgress(Types.ProgressType.BUFFERING, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Analyzing", "Analyzing..."), 0.0); }
                int nCount = m_project.Tracks.Count;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    MusicTrack track = m_project.Tracks[nIndex];
                    // SpeedFactor is recomputed against the project's list tempo before it is read
                    // below for crossfade scaling and the tempo modifier.
                    track.updateSpeedFactor(m_project.ListSpeedBpm);
                    // The defaults are the track's own source window, and the project fade
                    // duration becomes the crossfade.
                    MusicTrackData musicTrackData = new MusicTrackData(track.SourceStartTime, track.SourceStartTime + track.SourceDuration, dFadeDuration);
                    if (m_project.UseRecommendedTrackTimes)
                    {
                        musicTrackData.SourceStartTime = track.RecommendedStartTime;
                        musicTrackData.SourceEndTime = track.RecommendedEndTime;
                    }
                    musicTrackDataList.Add(musicTrackData);

                    if (m_project.DoAdjustTrackSpeeds)
                    {
                        // A single-track project has neither neighbour, so it skips beat detection
                        // altogether.
                        bool bHasFollowingTrack = (nIndex + 1) < m_project.Tracks.Count;
                        bool bHasPrecedingTrack = (nIndex > 0);
                        if (bHasFollowingTrack || bHasPrecedingTrack)
                        {
                            AudioSource audioSource = null;
                            try
                            {
                                // This source is opened only for beat detection and is released
                                // before the next iteration.
                                audioSource = Utils.CreateAudioSourceFromMusicTrack(track.SourceURI, track.SourceStartTime, track.SourceDuration, 1.0, 44100, 2, 2, false);
                                if (audioSource != null && audioSource.IsOk)
                                {
                                    double dSourceEndTime = musicTrackData.SourceEndTime;
                                    if ((dSourceEndTime <= 0) || (dSourceEndTime > audioSource.Duration))
                                    {
                                        dSourceEndTime = audioSource.Duration;
                                    }
                                    // The crossfade is converted from mix time into source time.
                                    // For example, a fade of 4 at SpeedFactor 1.25 covers 3.2 of
                                    // source audio.
                                    double dCrossfadeDuration = (musicTrackData.CrossfadeDuration / track.SpeedFactor);

                                    // dSourceEndTime now marks where the fade-out should begin in
                                    // the source.
                                    dSourceEndTime -= dCrossfadeDuration;

                                    if (bHasPrecedingTrack)
                                    {
                                        // The search window starts at the track's start and spans
                                        // the crossfade, but never less than
                                        // m_fSearchBeatTimeStampInterval. The fade-in then begins
                                        // on a beat near the chosen start.
                                        using (BeatFinder finder = new BeatFinder(audioSource, null, Math.Max(0, musicTrackData.SourceStartTime), Math.Max(dCrossfadeDuration, m_fSearchBeatTimeStampInterval), true))
                                        {
                                            musicTrackData.SourceStartTime = finder.getDetectedBeatNear(musicTrackData.SourceStartTime);
                                        }
                                        if (!bHasFollowingTrack) { audioSource.Close(); }
                                    }

                                    if (bHasFollowingTrack)
                                    {
                                        // The window is centred on the fade-out start, reaches
                                        // m_fSearchBeatTimeStampInterval to either side, and is
                                        // clipped to the source bounds. With end 196.8 and
                                        // interval 10, it covers 186.8 to 206.8 unless the audio
                                        // is shorter.
                                        using (BeatFinder finder = new BeatFinder(audioSource, null, Math.Max(0, dSourceEndTime - m_fSearchBeatTimeStampInterval), Math.Min(audioSource.Duration, dSourceEndTime + m_fSearchBeatTimeStampInterval) - Math.Max(0, dSourceEndTime - m_fSearchBeatTimeStampInterval), true))
                                        {
                                            double dBeatFound = finder.getDetectedBeatNear(dSourceEndTime);
                                            // A beat later than the planned fade-out start
                                            // shortens the crossfade, so the track still ends at
                                            // the same point. Example: end 200, fade 3.2, fade-out
                                            // start 196.8, beat at 197.3. The fade becomes 2.7
                                            // (3.375 in mix time at 1.25), and the end stays 197.3
                                            // + 2.7 = 200.
                                            if (dBeatFound > dSourceEndTime)
                                            {
                                                dCrossfadeDuration -= (dBeatFound - dSourceEndTime);
                                                musicTrackData.CrossfadeDuration = dCrossfadeDuration * track.SpeedFactor;
                                            }
                                            // A beat earlier than planned keeps the fade length
                                            // and moves the end earlier. A beat at 196.0 gives an
                                            // end of 199.2.
                                            musicTrackData.SourceEndTime = dBeatFound + dCrossfadeDuration;
                                        }
                                    }
                                    audioSource.Dispose();
                                    audioSource = null;
                                }
                            }
                            catch (Exception ex) 
                            {
                                // A track whose audio cannot be opened keeps whatever times were
                                // set before the failure, and the mix goes on.
                                log.Info("TrackMixerWorker: Could not open AudioSource: " + track.SourceURI);
                                log.Exception(ex);
                            }
                            finally
                            {
                                if (audioSource != null) { audioSource.Dispose(); }
                                audioSource = null;
                            }
                        }
                        // Analysis progress climbs as (n+1)/(count+1) of the analyze share. With 3
                        // tracks at factor 0.20, the third step reports 0.15, and the full share
                        // is reached at the next report.
                        if (HasProgressListener()) { fireProgress(Types.ProgressType.BUFFERING, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Analyzing", "Analyzing..."), ((double)(nIndex + 1) / ((double)(nCount + 1))) * m_fProgressFactorAnalyze); }
                    }
                }
            }
            else
            {
                int nCount = m_project.Tracks.Count;
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    // An end of -1 is ignored later, so the loaded track keeps its own end. A
                    // start of 0 is still applied to every track after the first.
                    musicTrackDataList.Add(new MusicTrackData(0, -1, dFadeDuration));
                }
            }

            if (HasProgressListener()) { fireProgress(Types.ProgressType.BUFFERING, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Initializing", "Initializing..."), m_fProgressFactorAnalyze); }
            List<Editor.Track> trackList = new List<Editor.Track>();

            /* prepare create common data, which must be equal for any track
             */
            string sCommonAlbumArtist = null;
            string sCommonAlbum = null;
            string sCommonGenre = null;
            string sCommonYear = null; // = Date/Recording time/creation time/encoding date/year
            /* start creating tracklist from project tracks
             */
            double dTrackCrossfadeDuration = 0;
            double dTotalMixDuration = 0;
            for (int nTrackIndex = 0; nTrackIndex < m_project.Tracks.Count; nTrackIndex++)
            {
                MusicTrack track = m_project.Tracks[nTrackIndex];

                if (track.Artist != null && track.Artist.Length > 0)
                {
                    if (sCommonAlbumArtist == null)
                    {
                        sCommonAlbumArtist = track.Artist;
                    }
                    else
                    {
                        if (sCommonAlbumArtist.Length > 0 && track.Artist != sCommonAlbumArtist)
                        {
                            sCommonAlbumArtist = "";
                        }
                    }
                }
                if (track.Album != null && track.Album.Length > 0)
                {
                    if (sCommonAlbum == null)
                    {
                        sCommonAlbum = track.Album;
                    }
                    else
                    {
                        if (sCommonAlbum.Length > 0 && track.Album != sCommonAlbum)
                        {
                            sCommonAlbum = "";
                        }
                    }
                }
                if (track.Genre != null && track.Genre.Length > 0)
                {
                    if (sCommonGenre == null)
                    {
                        sCommonGenre = track.Genre;
                    }
                    else
                    {
                        if (sCommonGenre.Length > 0 && track.Genre != sCommonGenre)
                        {
                            sCommonGenre = "";
                        }
                    }
                }
                if (track.Year != null && track.Year.Length > 0)
                {
                    if (sCommonYear == null)
                    {
                        sCommonYear = track.Year;
                    }
                    else
                    {
                        if (sCommonYear.Length > 0 && track.Year != sCommonYear)
                        {
                            sCommonYear = "";
                        }
                    }
                }

                // Each track uses its own fade length.
                dTrackCrossfadeDuration = musicTrackDataList[nTrackIndex].CrossfadeDuration;

                // create tracklist used to write the intelligent mix
                Editor.Track track2create = TrackUtils.createTrackFromUri(track.SourceURI, false, null);

                // One unloadable file aborts the whole mix before anything is written.
                if (track2create == null)
                {
                    throw new Exception("Could not load track data for file: " + track.SourceURI.Filename);
                }
                
                // The first track keeps the start it was loaded with, so a mix never opens partway
                // into its first song from an analysed start.
                if (nTrackIndex > 0) // not first track
                {
                    // use intelligent track defaults
                    track2create.SourceStartTime = musicTrackDataList[nTrackIndex].SourceStartTime;
                }

                // Only a positive end overrides the loaded end, which filters out the -1 default.
                if (musicTrackDataList[nTrackIndex].SourceEndTime > 0)
                {
                    track2create.SourceEndTime = musicTrackDataList[nTrackIndex].SourceEndTime;
                }

                // Each track starts where the running timeline currently ends, which already
                // overlaps the previous track by its crossfade.
                track2create.TrackStart = (dTotalMixDuration < 0) ? 0 : dTotalMixDuration;
                // The first track fades in only when the project asks for it. Every later track
                // fades in across the overlap.
                if ((nTrackIndex > 0) || (m_project.DoFirstFadeIn))
                {
                    TrackModifierFade modifierFadeIn = new TrackModifierFade();
                    modifierFadeIn.Timestamp = track2create.SourceStartTime; 
                    modifierFadeIn.StartValue = 0;
                    modifierFadeIn.EndValue = 1;
                    modifierFadeIn.Duration = dTrackCrossfadeDuration;
                    track2create.TrackModifier.Add(modifierFadeIn);
                }
                bool bFadedOut = false;
                // Every track except the last fades out, and the last does so only on request. The
                // fade-out is placed so that it ends at the track's end.
                if (((nTrackIndex + 1) < m_project.Tracks.Count) || (m_project.DoLastFadeOut))
                {
                    TrackModifierFade modifierFadeOut = new TrackModifierFade();
                    modifierFadeOut.Timestamp = track2create.SourceStartTime + (track2create.Duration - dTrackCrossfadeDuration);
                    modifierFadeOut.StartValue = 1;
                    modifierFadeOut.EndValue = 0;
                    modifierFadeOut.Duration = dTrackCrossfadeDuration;
                    track2create.TrackModifier.Add(modifierFadeOut);
                    bFadedOut = true;
                }

                // A tempo modifier is added only when the factor counts as a change. Its duration
                // is the track duration multiplied by the speed factor.
                if (m_bDoIntelligentMix && m_project.DoAdjustTrackSpeeds)
                {
                    if (Editor.Track.isChangedSpeedOrPitchFactor(track.SpeedFactor))
                    {
                        TrackModifierTempo modifierTempo = new TrackModifierTempo();
                        modifierTempo.Timestamp = track2create.SourceStartTime;
                        modifierTempo.Duration = track2create.Duration * track.SpeedFactor;
                        modifierTempo.SpeedFactor = track.SpeedFactor;
                        track2create.TrackModifier.Add(modifierTempo);
                    }
                }
                // A faded-out track advances the timeline by its duration minus the crossfade, so
                // the next track starts inside the fade. A track of 180 with fade 5 puts the next
                // TrackStart at 175. An unfaded last track adds its full length.
                if (bFadedOut)
                {
                    dTotalMixDuration += track2create.Duration - dTrackCrossfadeDuration;
                }
                else
                {
                    dTotalMixDuration += track2create.Duration;
                }
                trackList.Add(track2create);
            }

            /* initializing phase is finished
             */
            if (HasProgressListener()) { fireProgress(Types.ProgressType.BUFFERING, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Initializing", "Initializing..."), m_fProgressFactorAnalyze + m_fProgressFactorInit); }

            // An abort during preparation, or an empty project, returns without writing a file and
            // without an error.
            if (Aborted) { return; }

            if (trackList.Count < 1) { return; }
            
            // The mix file name is the project name plus the codec's first file extension, placed
            // in the selected folder.
            string sFilename = m_project.Filename + m_project.Codec.FileExtension[0];
            Peru.Uri targetURI = FilenameGenerator.GenerateTargetUri(m_project.SelectedFolder, sFilename, true, null);

            try
            {
                // This check sits inside the try so that an invalid target is logged and rethrown
                // like any write failure.
                if ((targetURI == null) || targetURI.IsEmpty || targetURI.IsFolder)
                {
                    throw new System.ArgumentException("TrackMixerWorker - invalid targetURI");
                }

                // write tracklist to file ...
                base.DoWriteTrackListToFile(trackList, m_project.Codec, targetURI);
            }
            catch (Exception exc)
            {
                if (targetURI != null)
                {
                    log.Info("TrackMixerWorker - Error while writing file: " + targetURI.ToString());
                }
                else
                {
                    log.Info("TrackMixerWorker - Error while writing file");
                }
                log.Exception(exc);

                // Only these two exception types get a specific user message. Every failure is
                // rethrown after logging.
                if (exc is UnauthorizedAccessException)
                {
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.TrackMixerWorker.UnauthorizedAccessException", "Could not create the mix, because the access to a file from the track list was denied.");
                }
                else if (exc is FileNotFoundException)
                {
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.TrackMixerWorker.FileNotFoundException", "Could not create the mix, because a file from the track list is missing. Maybe it was deleted or renamed.");
                }
                throw;
            };

            // mix phase is finished
            // and continue with optional phases...
            if (m_project.DoCreateCueSheet)
            {
                // An abort after encoding leaves the mix file in place and skips the cue sheet and
                // the tags.
                if (Aborted)
                {
                    trackList = null;
                    if (targetURI != null) { targetURI.Dispose(); } targetURI = null;
                    return;
                }
                if (HasProgressListener()) { fireProgress(Types.ProgressType.WRITEFILETAG, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.CreatingPlaylist", "Creating playlist..."), m_fProgressFactorAnalyze + m_fProgressFactorInit + m_fProgressFactorConvert); }
                try
                {
                    // The cue sheet is named after the written mix file with the cue extension, in
                    // the same folder.
                    Peru.Uri targetPlaylistURI = FilenameGenerator.GenerateTargetUri(m_project.SelectedFolder, Pathes.GetFileNameWithoutExtension(targetURI) + CueSheetFile.COMMON_FILE_EXTENSION, true, null);
                    if ((targetPlaylistURI == null) || targetPlaylistURI.IsEmpty || targetPlaylistURI.IsFolder)
                    {
                        throw new System.ArgumentException("TrackMixerWorker - invalid cue-sheet target URI");
                    }

                    CueSheetFileEntry cueSheetFileEntry = new CueSheetFileEntry(targetURI);
                    for (int nTrackIndex = 0; nTrackIndex < m_project.Tracks.Count; nTrackIndex++)
                    {
                        MusicTrack mixerTrack = m_project.Tracks[nTrackIndex];
                        // trackList got one entry per project track, or the loop above threw, so
                        // this index lines up.
                        Editor.Track mixerEditorTrack = trackList[nTrackIndex];

                        if (mixerTrack == null || mixerEditorTrack == null)
                        {
                            throw new Exception("Missing track for cue-sheet");
                        }
                        CueSheetTrack cueSheetTrack = new CueSheetTrack();
                        cueSheetTrack.Title = mixerTrack.Title;
                        cueSheetTrack.Performer = mixerTrack.Artist;
                        cueSheetTrack.Genre = mixerTrack.Genre;
                        cueSheetTrack.Date = mixerTrack.Year;
                        cueSheetTrack.SourceStartTime = mixerEditorTrack.TrackStart;
                        // Each track after the first is marked at the middle of its overlap with
                        // the previous track. With TrackStart 175 and a previous crossfade of 5,
                        // the cue point is 177.5.
                        if (nTrackIndex > 0)
                        {
                            cueSheetTrack.SourceStartTime += (musicTrackDataList[nTrackIndex - 1].CrossfadeDuration / 2); ;
                        }
                        cueSheetFileEntry.AddTrack(cueSheetTrack);
                        cueSheetTrack.Dispose();
                    }

                    CueSheetFile newCueSheetFile = new CueSheetFile();
                    // A conflicting album or artist is written as "", and a value absent from all
                    // tracks stays null.
                    newCueSheetFile.Album = sCommonAlbum;
                    newCueSheetFile.AlbumArtist = sCommonAlbumArtist;
                    newCueSheetFile.AddFile(cueSheetFileEntry);
                    newCueSheetFile.Save(targetPlaylistURI, true);
                    newCueSheetFile.Dispose();
                    cueSheetFileEntry.Dispose();
                }
                catch (Exception exc)
                {
                    if (targetURI != null)
                    {
                        log.Info("TrackMixerWorker - Error while creating cue-sheet: " + targetURI.ToString());
                    }
                    else
                    {
                        log.Info("TrackMixerWorker - Error while creating cue-sheet");
                    }
                    log.Exception(exc);
                    // A cue-sheet failure is still rethrown even though the mix file already
                    // exists. The message tells the user the mix itself succeeded.
                    LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.TrackMixerWorker.CreateCueSheetException", "Could not create the cue-sheet playlist for the mix. But the mix has been finished successfully.");
                    throw;
                };
            }

            if (Aborted)
            {
                trackList = null;
                if (targetURI != null) { targetURI.Dispose(); } targetURI = null;
                return;
            }
            if (HasProgressListener()) { fireProgress(Types.ProgressType.WRITEFILETAG, Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.WriteFileTags", "Writing file tags..."), m_fProgressFactorAnalyze + m_fProgressFactorInit + m_fProgressFactorConvert); }
            try
            {
                // Tags are loaded from the new mix file and then overwritten with the common
                // values and a creator comment.
                TrackFileTag fileTag = new TrackFileTag(new MusicTrack() { SourceURI = targetURI }, targetURI);
                fileTag.Load(false);
                fileTag.Album = sCommonAlbum;
                fileTag.Artist = sCommonAlbumArtist;
                fileTag.Genre = sCommonGenre;
                fileTag.Year = sCommonYear;
                fileTag.Comment = "Created by " + Codeman.ApplicationName;
                fileTag.Store(false);
                fileTag.Dispose();
            }
            catch (Exception exc)
            {
                if (targetURI != null)
                {
                    log.Info("TrackMixerWorker - Error while creating mix file tags: " + targetURI.ToString());
                }
                else
                {
                    log.Info("TrackMixerWorker - Error while creating mix file tags");
                }
                log.Exception(exc);
                LastErrorUserMessage = Ash_Lang2.Interop.Lang._("MusicStudio.Error.TrackMixerWorker.CreateFileTagsException", "Could not write the file tags for the mix. But the mix file has been created successfully.");
                throw;
            }
            finally
            {
                trackList = null;
                // This finally block disposes the target URI for both a successful and a failed
                // tag write.
                if (targetURI != null) { targetURI.Dispose(); } targetURI = null;
            };
        }

        // returns 'true' if ok and conversation continues normally, 
        // 'false' if conversation process should be stopped/aborted
        protected override bool AudioConvert_CallbackFunc(double progress, int streamIndex)
        {
            if (HasProgressListener())
            {
                // Encoder progress is mapped into the convert share after the analyze and init
                // shares. With the default factors and progress 0.5, it reports 0.1 + 0.5 × 0.89 =
                // 0.545. A NaN progress is reported as the start of that share.
                double percent = progress;
                if (double.IsNaN(percent))
                {
                    log.Warning("AudioConvertCallbackFunc: parameter 'progress' of type double is 'NaN'");
                    percent = 0;
                }
                fireProgress(Types.ProgressType.MIXING, m_sMixingProgressText, m_fProgressFactorAnalyze + m_fProgressFactorInit + (percent * m_fProgressFactorConvert));
            }
            // Returning false makes the encoder stop, so an abort takes effect during conversion.
            return (Aborted == false);
        }

        // ------------------------------
        // HELPER
        // ------------------------------

        private class MusicTrackData
        {
            public double SourceStartTime;
            public double SourceEndTime = -1;
            public double CrossfadeDuration;

            public MusicTrackData(double fCrossfadeDuration)
            {
                CrossfadeDuration = fCrossfadeDuration;
            }

            public MusicTrackData(double fSrcStartTime, double fSrcEndTime, double fCrossfadeDuration)
            {
                SourceStartTime = fSrcStartTime;
                SourceEndTime = fSrcEndTime;
                CrossfadeDuration = fCrossfadeDuration;
            }
        }

        // ------------------------------
        // MEMBER VARIABLES
        // ------------------------------

        private TrackMixerProject m_project = null;
        private bool m_bDoIntelligentMix;
        /// <summary>
        /// These factors are shares of the overall progress scale, and the constructor overwrites
        /// analyze and convert.
        /// </summary>
        private double m_fProgressFactorInit = 0.1;
        private double m_fProgressFactorAnalyze = 0;
        private double m_fProgressFactorConvert = 0.89;
        private double m_fProgressFactorCueSheet = 0;
        /// <summary>
        /// The beat search reaches this far around a crossfade point, in the same time unit as the
        /// track times.
        /// </summary>
        private double m_fSearchBeatTimeStampInterval = 10.0;
        private readonly string m_sMixingProgressText = Ash_Lang2.Interop.Lang._("MusicStudio.TrackMixerWorker.Mixing", "Mixing tracks");
    }
}
