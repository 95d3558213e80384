/*
 * Shared base for workers that encode a track list into an audio file. DoWriteTrackListToFile
 * serialises editor tracks to XML and passes them to DoWriteXmlTrackListToFile. That method builds
 * an audio source from the XML at the codec's format and runs a TrackConverter to the target,
 * forwarding progress through the subclass's AudioConvert_CallbackFunc.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Classes.Editor;
using MusicStudio.Interfaces;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Exceptions;
using Peru;
using System;
using System.Collections.Generic;

namespace MusicStudio.Classes.Worker
{
    public abstract class WriteTrackListToFile : WorkerBase
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// The progress delegate is created once and handed to every converter this worker runs.
        /// </summary>
        private AudioEncoder.AudioEncoderCallback progressCallback;

        // returns 'true' if ok and conversation continues normally, 
        // 'false' if conversation process should be stopped/aborted
        protected abstract bool AudioConvert_CallbackFunc(double progress, int streamIndex);

        public WriteTrackListToFile()
        {
            // The delegate binds to the subclass override even though it is created in the base
            // constructor.
            progressCallback = new AudioEncoder.AudioEncoderCallback(AudioConvert_CallbackFunc);
        }

        protected void DoWriteTrackListToFile(IList<Track> trackList, ICodec codec, Peru.Uri targetURI)
        {
            if (trackList == null)
            {
                throw new System.ArgumentNullException("DoWriteTrackListToFile: trackList = null");
            }
            if (trackList.Count < 1)
            {
                throw new System.ArgumentException("DoWriteTrackListToFile: trackList is empty");
            }
            if (codec == null)
            {
                throw new System.ArgumentNullException("DoWriteTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new System.ArgumentNullException("DoWriteTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new System.ArgumentNullException("DoWriteTrackListToFile: targetURI is no file");
            }

            // The editor tracks, with their fade and tempo modifiers, are turned into the XML form
            // the audio source reads.
            string xml = TrackXmlWriter.createXmlFromTracklist(trackList);

            // write these xml data to file
            DoWriteXmlTrackListToFile(xml, codec, targetURI);
        }

        protected void DoWriteXmlTrackListToFile(string xmlTrackList, ICodec codec, Peru.Uri targetURI)
        {
            if (xmlTrackList == null)
            {
                throw new System.ArgumentNullException("DoWriteXmlTrackListToFile: xmlTrackList = null");
            }
            if (xmlTrackList.Length < 1)
            {
                throw new System.ArgumentException("DoWriteXmlTrackListToFile: xmlTrackList is empty");
            }
            if (codec == null)
            {
                throw new System.ArgumentNullException("DoWriteXmlTrackListToFile: codec = null");
            }
            if (targetURI == null)
            {
                throw new System.ArgumentNullException("DoWriteXmlTrackListToFile: targetURI = null");
            }
            if (targetURI.IsEmpty || targetURI.IsFolder)
            {
                throw new System.ArgumentNullException("DoWriteXmlTrackListToFile: targetURI is no file");
            }

            AudioSource audioSource = null;
            try
            {
                // The XML is rendered at the codec's sample rate, channel count and sample width,
                // so the converter receives matching audio.
                audioSource = new AudioSource(xmlTrackList, codec.SampleRate, codec.Channels, codec.BytesPerSample);
                if ((audioSource == null) || (!audioSource.IsOk))
                {
                    throw new Exception("could not create audio source from trackxml: " + xmlTrackList);
                }
                TrackConverter trackConverter = new TrackConverter(audioSource, codec, targetURI, false);
                trackConverter.ConvertCallback = progressCallback;
                // Execute runs the whole conversion before returning, calling progressCallback
                // along the way.
                trackConverter.Execute();
            }
            catch (MusicStudioInteropException exc)
            {
                log.Exception(exc);
                LastError = exc;
                LastErrorUserMessage = exc.Message;
                throw;
            }
            finally
            {
                // The audio source is disposed and a full collection with finalizers runs after
                // both success and failure.
                if (audioSource != null) { audioSource.Dispose(); } audioSource = null;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            };
        }
    }
}
