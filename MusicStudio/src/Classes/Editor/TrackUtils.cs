/*
 * Builds Track objects in two ways. One opens an audio source for a media URI, reads its duration
 * and can collect amplitude samples; the other builds a synthetic track with sine amplitudes for
 * tests. Failures while reading are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes.Editor
{
    public class TrackUtils
    {

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        //----------------------------------------------------------------------
        public delegate bool CreateTrackFromUriHandler(Peru.Uri uri, double fProgress);

        public static Track createTrackFromUri(Peru.Uri uri, bool bFetchStreamSamples, CreateTrackFromUriHandler callback)
        {

            // A null, empty or folder URI gives null without opening anything.
            if (uri == null || uri.IsEmpty || uri.IsFolder)
                return null;

            Track ret = null;
            AudioSource inputMedia = null;

            try
            {
                inputMedia = new AudioSource(uri, 44100, 2, 2, bFetchStreamSamples);

                if (inputMedia != null && inputMedia.IsOk)
                {
                    // The track spans the whole source, from 0 to the source duration.
                    ret = new Track(uri, 0, inputMedia.Duration);
                    if (bFetchStreamSamples)
                    {
                        List<float> channelLeft = new List<float>();

                        AudioSource.FetchStreamSamplesCallbackHandler stowAmplitudes = (AudioSource audioSource, double fProgress, float[] aSamples) =>
                        {
                            // Keeps only the values at even indices of each block: a block of a,
                            // b, c, d adds a and c.
                            for (int i = 0; i < aSamples.Length; i += 2)
                            {
                                channelLeft.Add(aSamples[i]);
                            }
                            // Returns true when there is no callback; otherwise the caller's
                            // result for this URI and progress goes back to FetchStreamSamples.
                            if (callback == null)
                                return true;
                            return callback.Invoke(uri, fProgress);
                        };

                        inputMedia.FetchStreamSamples(stowAmplitudes, TrackConstants.TrackValueInterval);
                        ret.RealChannelAmplitudes = channelLeft;
                    }

                    // The source is disposed and nulled here so the finally block does not dispose
                    // it a second time. If an exception comes after the Track was built, that
                    // Track is still returned, possibly without amplitudes.
                    inputMedia.Dispose();
                    inputMedia = null;

                }
            }
            catch (Exception e)
            {
                log.Info("createTrackFromUri Exception for: " + uri.ToString());
                log.Exception(e);
            }
            finally
            {
                if (inputMedia != null)
                    inputMedia.Dispose();
                inputMedia = null;
            }

            return ret;
        }
        //----------------------------------------------------------------------
        /// creates a test track without uri whose amplitude data is a sine wave scaled by fMaxAmplitude.
        /// AmplitudeData-List has one element every TrackValueInterval over fCompleteSourceDuration.

        public static Track createTestTrackWithAmplitudeData(double fTrackStart, double fSourceStart, double fSourceEnd, double fCompleteSourceDuration, double fMaxAmplitude)
        {

            Track ret = new Track(null, fSourceStart, fSourceEnd);
            ret.TrackStart = fTrackStart;

            // fill amplitude test data - one value every TrackValueInterval
            int entries = (int)(fCompleteSourceDuration / TrackConstants.TrackValueInterval) + 1;
            // The entry count is the number of whole intervals in fCompleteSourceDuration plus
            // one, so both ends are sampled when the duration is an exact multiple: three
            // intervals give four values.
            List<float> testAmplitudes = new List<float>();
            for (int i = 0; i < entries; i++)
            {
                double x = i * TrackConstants.TrackValueInterval;
                // x is the time of the sample, so the sine repeats every two pi time units.
                float y = (float)(Math.Sin(x) * fMaxAmplitude);
                testAmplitudes.Add(y);
            }
            ret.RealChannelAmplitudes = testAmplitudes;

            return ret;
        }




    }

}
