/*
 * Represents one clip on the editor timeline: a span of a source between SourceStartTime and
 * SourceEndTime, placed at TrackStart, with a collection of modifiers that change speed, pitch and
 * volume. The product of all speed modifiers scales the source span into the timeline Duration,
 * and the same factor stretches the amplitude list used for drawing. CutAt splits a track in two
 * by cloning it and dividing source times and modifiers at the cut, and GetCacheImageAuto renders
 * a waveform bitmap that is reused while the view stays inside the cached area. Changes to
 * modifiers or amplitudes clear the cached bitmap so the next draw rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

using System.Runtime.CompilerServices;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using System.Windows.Media;

using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;

namespace MusicStudio.Classes.Editor
{
    public class Track : ICloneable, IDisposable
    {
        #region constants

        public enum TrackTypeEnum
        {
            Normal,
            Silent
        }

        #endregion constants

        #region member variables

        /// <summary>
        /// Read and incremented in init, so each constructor call takes the next value, starting at
        /// 0.
        /// </summary>
        private static ulong g_UniqueIdCounter = 0;

        protected ulong m_nTrackUniqueId;
        protected RenderTargetBitmap m_AmplitudesImageCache = null;
        /// <summary>
        /// Records the pixel span, height, zoom and pen a cached bitmap was drawn with, so a later
        /// draw can tell whether the bitmap still fits.
        /// </summary>
        protected struct CacheParemters
        {
            public CacheParemters(int nCacheStart, int nCacheEnd, int nHeight, double fZoomFactor, Pen pen)
            {
                CacheStart = nCacheStart;
                CacheEnd = nCacheEnd;
                Height = nHeight;
                ZoomFactor = fZoomFactor;
                MyPen = pen;
            }

            /// <summary>
            /// The cache stays valid while the zoom is unchanged within 0.00001, the requested view
            /// lies inside the cached span, the height differs by at most 2 pixels and the very
            /// same Pen object is used; a different pen object counts as a change even if it draws
            /// alike.
            /// </summary>
            public bool IsValid(int nViewStart, int nViewEnd, int nHeight, double fZoomFactor, Pen pen)
            {
                if (Math.Abs(fZoomFactor - ZoomFactor) > 0.00001)
                    return false;

                if (nViewStart < CacheStart)
                    return false;

                if (nViewEnd > CacheEnd)
                    return false;

                if (Math.Abs(nHeight - Height) > 2)
                    return false;

                if (MyPen != pen)
                    return false;

                return true;
            }

            public int CacheStart { get; set; }
            public int CacheEnd { get; set; }
            public int Height { get; set; }
            public double ZoomFactor { get; set; }
            public Pen MyPen { get; set; }
        };

        /// <summary>
        /// Starts with an empty 0..0 span; the null image cache alone forces the first render.
        /// </summary>
        protected CacheParemters m_CacheParams = new CacheParemters(0, 0, 0, 0, null);

        #endregion member variables

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A parameterless track is silent, has no URI and an empty source span.
        /// </summary>
        public Track()
        {
            TrackType = TrackTypeEnum.Silent;
            Uri = null;
            init(0,0);
        }


        public Track(Peru.Uri uri, double fSourceStartTime, double fSourceEndTime)
        {
            TrackType = TrackTypeEnum.Normal;
            SetUri(uri);
            init(fSourceStartTime, fSourceEndTime);
        }

        public Track(double fSourceStartTime, double fSourceEndTime, string sUri)
        {
            TrackType = TrackTypeEnum.Normal;
            SetUri(sUri);
            init(fSourceStartTime, fSourceEndTime);
        }

        /// <summary>
        /// The finalizer calls Dispose, which releases the URI only once.
        /// </summary>
        ~Track()
        {
            Dispose();
        }

        #region Properties
        public ulong Guid
        {
            get { return m_nTrackUniqueId; }
        }

        /// <summary>
        /// Every constructor runs this: it takes a new Guid, sets the source span and installs an
        /// empty modifier collection, which hooks the change handler.
        /// </summary>
        void init(double fSourceStartTime, double fSourceEndTime)
        {
            m_AmplitudesImageCache = null;
            m_nTrackUniqueId = g_UniqueIdCounter;
            g_UniqueIdCounter++;


            SourceStartTime = fSourceStartTime;
            SourceEndTime = fSourceEndTime;


            TrackModifier = new ObservableCollection<ITrackModifier>();
            m_cachedChannelAmplitudes = null;
        }

        /// <summary>
        /// All modifiers of the track
        /// </summary>
        public ObservableCollection<ITrackModifier> TrackModifier
        {
            get
            {
                return m_TrackModifier;
            }
            // Removing the handler from the assigned collection before adding it keeps it from
            // being registered twice when the same collection is assigned again; every later
            // change to it clears the drawing cache.
            set
            {
                m_TrackModifier = value;
                try
                {
                    m_TrackModifier.CollectionChanged -= trackmodifiers_changed;
                }
                catch (Exception)
                {
                }
                m_TrackModifier.CollectionChanged += trackmodifiers_changed;
            }
        }

        private void trackmodifiers_changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            clearDrawingCache();
        }

        /// <summary>
        /// Retrieves the first track modifier of a certain type
        /// </summary>
        public T GetFirstTrackModifierOfType<T>() where T : class
        {
            foreach (ITrackModifier trackModifier in TrackModifier)
            {
                if (trackModifier.GetType().Equals(typeof(T)))
                {
                    clearDrawingCache();
                    return trackModifier as T;
                }
            }

            return null;
        }


        /// <summary>
        /// Removes all modifiers with a certain type
        /// </summary>
        public void RemoveAllModifierOfType(Type type)
        {
            //Find all items that match type and remove them
            for (int i = TrackModifier.Count - 1; i >= 0; i--)
            {
                // Walks backwards so removals do not shift the indexes still to be checked; the
                // exact type must match, and each RemoveAt raises CollectionChanged and clears the
                // drawing cache.
                if (TrackModifier[i].GetType().Equals(type))
                {
                    TrackModifier.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// reaction on a changed track speed. Change all modifiers timestamps and
        /// duration accordingly so that they don't move relative to timeline
        /// </summary>
        public void HandleSpeedChanged(double fOldSpeedFactor)
        {
            // Modifier times are source-relative: each offset from SourceStartTime and each
            // duration is multiplied by new speed over old speed, and SpeedFactor must already
            // reflect the new modifiers when this is called. Example: source start 1000, old
            // factor 1, new factor 2, a modifier at 1500 lasting 200 moves to 2000 and lasts 400.
            double fFactor = SpeedFactor / fOldSpeedFactor;

            foreach(var modifier in TrackModifier)
            {
                modifier.Timestamp = (modifier.Timestamp - SourceStartTime)* fFactor + SourceStartTime;
                modifier.Duration = modifier.Duration * fFactor;
            }

            clearDrawingCache();
            // The stretched amplitude array depends on SpeedFactor, so it is rebuilt on its next
            // read.
            m_cachedChannelAmplitudes = null;
        }


        /// <summary>
        /// The type of the track
        /// </summary>
        public TrackTypeEnum TrackType { get; set; }

        /// <summary>
        /// The URI of the track
        /// </summary>
        public Peru.Uri Uri { get; protected set; }

        /// <summary>
        /// sets the track URI
        /// </summary>
        /// <param name="uri">The uri to set</param>
        public void SetUri(Peru.Uri uri)
        {
            // A null or empty Peru.Uri goes through the string overload with an empty string, so
            // the old Uri is still disposed and replaced.
            if (uri == null || uri.IsEmpty)
            {
                SetUri(string.Empty);
                return;
            }

            SetUri(uri.ToString());
        }

        /// <summary>
        /// sets the track URI
        /// </summary>
        /// <param name="sUri">The uri to set</param>
        public void SetUri(string sUri)
        {
            // The previous Uri is disposed before being replaced; a passed Peru.Uri is not kept
            // but rebuilt from its string form.
            if (Uri != null)
            {
                Uri.Dispose();
            }
            Uri = Utils.PeruUriFromString(sUri);
        }

        /// <summary>
        /// Source start time of the track (this is the time in milliseconds (relative to the playable signal) from which playback will start).
        /// </summary>
        public double SourceStartTime { get; set; }

        /// <summary>
        /// Source end time of the track (this is the time in milliseconds (relative to the playable signal) from which playback will stop).
        /// </summary>
        public double SourceEndTime { get; set; }


        /// <summary>
        /// Track duration object.
        /// </summary>
        public double Duration
        {
            get
            {
                return getDurationForSpeedFactor(SpeedFactor);
            }
        }


        /// <summary>
        /// Timeline length of the source span at a given speed: a source span of 4000 at factor 2
        /// lasts 2000.
        /// </summary>
        public double getDurationForSpeedFactor(double fSpeedFactor)
        {
            return (SourceEndTime - SourceStartTime) / fSpeedFactor;
        }


        /// <summary>
        /// True when the track overlaps the range: it covers either end of the range or lies wholly
        /// within it, and touching ends count as overlap.
        /// </summary>
        public bool IsInside(Range range)
        {
            if (TrackStart <= range.To && TrackEnd >= range.To)
            {
                return true;
            }

            if (TrackStart <= range.From && TrackEnd >= range.From)
            {
                return true;
            }

            return TrackStart >= range.From && TrackEnd <= range.To;
        }


        /// <summary>
        /// Track position on the timeline.
        /// </summary>
        public double TrackStart { get; set; }

        /// <summary>
        /// Track end position on the timeline.
        /// </summary>
        public double TrackEnd
        {
            get
            {
                return TrackStart + Duration;
            }
        }

        /// <summary>
        /// The speed factor of the track
        /// </summary>
        public double SpeedFactor
        {
            // Product of the factors of all ITrackModifierSpeed modifiers, 1 when there are none;
            // recomputed on every read.
            get
            {
                double fSpeedFactor = 1.0d;
                foreach (ITrackModifier modifier in TrackModifier)
                {
                    ITrackModifierSpeed modifierSpeed = modifier as ITrackModifierSpeed;
                    if (modifierSpeed != null)
                    {
                        fSpeedFactor *= modifierSpeed.SpeedFactor;
                    }
                }

                return fSpeedFactor;
            }
        }

        public void clearDrawingCache()
        {
            m_AmplitudesImageCache = null;
        }

        /// <summary>
        /// Product of PitchFactor over TrackModifierPitch and TrackModifierTempo modifiers, 1 when
        /// there are none.
        /// </summary>
        public double PitchFactor
        {
            get
            {
                double fPitchFactor = 1.0d;

                foreach (ITrackModifier modifier in TrackModifier)
                {
                    TrackModifierPitch modifierPitch = modifier as TrackModifierPitch;
                    if (modifierPitch != null)
                    {
                        fPitchFactor *= modifierPitch.PitchFactor;
                    }

                    TrackModifierTempo tempoPitch = modifier as TrackModifierTempo;
                    if (tempoPitch != null)
                    {
                        fPitchFactor *= tempoPitch.PitchFactor;
                    }
                }

                return fPitchFactor;
            }
        }

        public static bool isChangedSpeedOrPitchFactor(double fFactor)
        {
            // Treats factors within 0.00001 of 1 as unchanged.
            return !Utils.IsDoubleEqual(fFactor, 1.0, 0.00001);
        }


        /// <summary>
        /// scaled amplitudes depending on SpeedFactor, eg. interpolated due to speed/pitch-factor != 1
        /// </summary>
        public float[] ScaledChannelAmplitudes
        {
            // Built lazily from the real amplitudes at the current SpeedFactor and kept until
            // RealChannelAmplitudes is set or HandleSpeedChanged runs; returns null while no real
            // amplitudes are set.
            get
            {
                if (m_realChannelAmplitudes == null)
                {
                    return null;
                }

                if (m_cachedChannelAmplitudes == null)
                {
                    clearDrawingCache();
                    m_cachedChannelAmplitudes = createInterpolatedAmplitudeList(m_realChannelAmplitudes, SpeedFactor).ToArray();
                }

                return m_cachedChannelAmplitudes;
            }
        }


        /// <summary>
        /// REAL original amplitudes, i.e. from file. Track speed or Pitch does not change this array.
        /// </summary>
        public List<float> RealChannelAmplitudes
        {
            get
            {
                return m_realChannelAmplitudes;
            }
            set
            {
                m_realChannelAmplitudes = value;
                m_cachedChannelAmplitudes = null;
                clearDrawingCache();
            }
        }

        /// <summary>
        /// Resamples the list to Count times fSpeedFactor entries, rounded down, by linear
        /// interpolation between neighbours. The source list itself is returned when the factor is
        /// within 0.00001 of 1 or when the new length differs from the old by fewer than 3 entries.
        /// </summary>
        private static List<float>  createInterpolatedAmplitudeList(List<float> srcList, double fSpeedFactor)
        {
            if (srcList == null || !isChangedSpeedOrPitchFactor(fSpeedFactor))
            {
                return srcList;
            }

            List<float> destList = new List<float>();

            int nByteCountSource = srcList.Count;
            int nByteCountDest = (int)Math.Floor(nByteCountSource * fSpeedFactor);

            if (Math.Abs(nByteCountSource - nByteCountDest) < 3)
            {
                return srcList;
            }

            destList.Add(srcList[0]);
            int nDestLastIndex = 0;
            for (int nSourceIndex = 1; nSourceIndex < nByteCountSource; nSourceIndex++)
            {
                // Each source index is mapped proportionally onto the destination. Example: 0, 6,
                // 12 at factor 2 gives 6 slots; index 1 maps to slot 2 and index 2 to slot 5, so
                // the result is 0, 3, 6, 8, 10, 12.
                int nDestIndex = (nSourceIndex * (nByteCountDest - 1)) / (nByteCountSource - 1);
                int nInterpolatedInsertCount = nDestIndex - nDestLastIndex;


                float fDiff = srcList[nSourceIndex] - srcList[nSourceIndex - 1];
                // Writes the interpolated values from the previous source point up to this one;
                // when two source points fall on the same slot, nothing is added.
                for (int i = 1; i <= nInterpolatedInsertCount; i++)
                {
                    if (nInterpolatedInsertCount == 0)
                    {
                        destList.Add(srcList[nSourceIndex - 1]);
                    }
                    else
                    {
                        destList.Add(srcList[nSourceIndex - 1] + ((fDiff * i) / nInterpolatedInsertCount));
                    }
                }

                nDestLastIndex = nDestIndex;
            }

            return destList;
        }
        #endregion

        /// <summary>
        /// Lists every public property by reflection; a property whose getter throws is left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(base.ToString());
            sb.Append("\n");
            
            foreach (PropertyInfo info in this.GetType().GetProperties())
            {
                try
                {
                    object val = info.GetValue(this, null);
                    sb.AppendLine(info.Name + ": " + (val == null ? "null" : val.ToString()));
                }
                catch (Exception)
                {
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits the track at the specified time
        /// </summary>
        /// <param name="fAtTimeStamp">Time of the split</param>
        /// <param name="fSilenceBetweenTracks">Silence duration to add between both tracks</param>
        public Track CutAt(double fAtTimeStamp, double fSilenceBetweenTracks = 0)
        {
            //Do not split if split position is outside of track
            if (TrackStart > fAtTimeStamp || TrackEnd < fAtTimeStamp)
            {
                // A cut outside the track leaves its times unchanged and returns null; both track
                // ends count as inside.
                log.Warning("Track.CutAt: Track outside split timestamp (split time: " + fAtTimeStamp + " ): " + ToString());
                clearDrawingCache();
                return null;
            }

            //Clone object
            Track newTrack = (Track)this.Clone();

            if (newTrack == null)
            {
                log.Warning("could not split track (timestamp: " + fAtTimeStamp + ").");
            }

            // The cut time is converted to source time by the speed factor. Example: track at
            // 1000, source start 0, factor 2, cut at 3000 gives the first part source 0..1000 and
            // the second part source from 1000, placed at 3000 plus the silence.
            double fSpeedFactor = SpeedFactor;

            //Fix source end time of old track (set other end where it is cut)
            double fOldEndTime = fAtTimeStamp - TrackStart;
            SourceEndTime = SourceStartTime + fOldEndTime / fSpeedFactor;

            //newTrack track.SourceStartTime is already set in cloning, but we need to apply to postsilence
            newTrack.SourceStartTime += (fOldEndTime / fSpeedFactor);
            newTrack.TrackStart = fAtTimeStamp + fSilenceBetweenTracks;

            // Only an empty second part is rejected; a cut exactly at TrackStart leaves this track
            // with zero length and still returns the new track.
            if (newTrack.Duration <= 0)
            {
                log.Info("Track.CutAt: Cut empty track (split time: " + fAtTimeStamp + " ): " + ToString());
                clearDrawingCache();
                return null;
            }

            //Recalulate modifiers!
            ObservableCollection<ITrackModifier> oldModifiers = TrackModifier;
            // Both tracks get fresh collections, and assigning them hooks the change handler; the
            // old collection is only read from here on.
            TrackModifier = new ObservableCollection<ITrackModifier>();
            newTrack.TrackModifier = new ObservableCollection<ITrackModifier>();

            // Modifier positions are compared against the cut offset from TrackStart added to
            // SourceStartTime.
            double fAtTimeStampOffset = fOldEndTime + SourceStartTime;

            foreach (ITrackModifier modifier in oldModifiers)
            {
                double fMod1Start = modifier.Timestamp;
                double fMod1End = fMod1Start + modifier.Duration;

                if (fMod1End <= fAtTimeStampOffset)
                {
                    //Mod1 is inside front, keep old.
                    TrackModifier.Add(modifier);
                }
                else if (fMod1Start >= fAtTimeStampOffset)
                {
                    //Mod1 is after cutoff, move settings to new track
                    newTrack.TrackModifier.Add(modifier);
                }
                else if ((fMod1Start < fAtTimeStampOffset) && (fAtTimeStampOffset < fMod1End))
                {
                    //Mod1 needs splitting
                    ITrackModifier m1Cloned = modifier.CutAt(fAtTimeStampOffset);

                    if (m1Cloned == null)
                    {

                        log.Warning("could not split track modifier (modifier timestamp: " + fAtTimeStampOffset + " / track split time: " + fAtTimeStamp + " ): " + modifier.ToString());
                    }
                    TrackModifier.Add(modifier);
                    newTrack.TrackModifier.Add(m1Cloned);
                }
            }

            clearDrawingCache();

            return newTrack;
        }


        /// <summary>
        /// Clones track (excluding not cloneable settings)
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Builds a fresh track, so the clone gets a new Guid and its own Peru.Uri from the
            // string form; the amplitude list is shared by reference, while each modifier is
            // cloned.
            Track newTrack = new Track();

            newTrack.TrackType = this.TrackType;
            newTrack.SetUri(this.Uri);
            newTrack.SourceStartTime = this.SourceStartTime;
            newTrack.SourceEndTime = this.SourceEndTime;
            newTrack.TrackStart = this.TrackStart;
            newTrack.RealChannelAmplitudes = this.RealChannelAmplitudes;

            newTrack.TrackModifier = new ObservableCollection<ITrackModifier>();
            foreach (ITrackModifier modifier in this.TrackModifier)
            {
                //Clone and add all modifiers!
                newTrack.TrackModifier.Add((ITrackModifier)modifier.Clone()); ;
            }

            return newTrack;
        }

        #region Drawoptimized amplitudes
        /// <summary>
        /// Largest value in a window of nRange/2 entries on each side of nIndex, cut off at the
        /// array ends; since the search starts at 0, negative values read as 0. Example: nRange 4
        /// at index 1 scans indexes 0 to 3.
        /// </summary>
        private float getMaxVolumeOfTimeslot(float[] aValues, int nIndex, int nRange)
        {
            int nHalf = nRange / 2;
            int nFrom = Math.Max(0, nIndex - nHalf);
            int nTo = Math.Min(aValues.Length - 1, nIndex + nHalf);
            float fVolume = 0;

            for (int i = nFrom; i <= nTo; i++)
            {
                fVolume = Math.Max(fVolume, aValues[i]);
            }

            return fVolume;
        }

        /// <summary>
        /// Multiplies the linear ramps of every fade modifier covering the position, from
        /// StartValue at its start to EndValue at its end, and gives 1 if none covers it. Example:
        /// a fade from 0.0 to 1.0 over 1000..2000 gives 0.25 at 1250.
        /// </summary>
        private double getTrackModifierVolumeFactor(double fRelativetoTrackPos)
        {
            double fTrackModifierVolumeFactor = 1.0;

            //Get all fader modifiers
            foreach (ITrackModifier modifier in TrackModifier)
            {
                //Only the fader modifiers are relevant for this factor
                double fModifierStart = modifier.Timestamp;
                double fModifierEnd = fModifierStart + modifier.Duration;

                if (
                    (fModifierStart <= (fRelativetoTrackPos)) &&
                    ((fRelativetoTrackPos) <= fModifierEnd) &&
                    modifier.GetType().Equals(typeof(TrackModifierFade))
                    )
                {
                    double fStartValue = ((TrackModifierFade)modifier).StartValue;
                    double fEndValue = ((TrackModifierFade)modifier).EndValue;

                    double fValue = (((fRelativetoTrackPos) - fModifierStart) / modifier.Duration) * (fEndValue - fStartValue) + fStartValue;

                    fTrackModifierVolumeFactor *= fValue;
                }
            }

            return fTrackModifierVolumeFactor;
        }


        /// <summary>
        /// Returns Image with chached values.Renderer only has to calculate that delta. 
        /// Calculations for same values is skipped
        /// </summary>
        public ImageSource GetCacheImageAuto(Range viewRange, int nHeight, System.Windows.Media.Pen pen, double fZoomFactorX, 
                                              ref int nCacheOffsetX, ref int nImageWidth)
        {
            // View bounds are clipped to the track and turned into pixels relative to TrackStart,
            // the space in which CacheParemters is checked.
            double fTrackRelativeViewStart = Math.Max(TrackStart, viewRange.From) - TrackStart;
            double fTrackRelativeViewEnd = Math.Min(TrackEnd, viewRange.To) - TrackStart;
            int nRelativeViewStart = (int)(fTrackRelativeViewStart * fZoomFactorX);
            int nRelativeViewEnd = (int)(fTrackRelativeViewEnd * fZoomFactorX);

            if (m_AmplitudesImageCache == null || !m_CacheParams.IsValid(nRelativeViewStart, nRelativeViewEnd, nHeight, fZoomFactorX, pen))
            {
                if (m_AmplitudesImageCache != null)
                {
                    //Very important note:
                    //Explicitly dispose the internal RenderTargetBitmap, because RenderTargetBitmap does not implement IDisposable?!?!
                    var field = m_AmplitudesImageCache.GetType().GetField("_renderTargetBitmap", BindingFlags.Instance | BindingFlags.NonPublic);
                    // Reads the private _renderTargetBitmap field by reflection and disposes it if
                    // it is IDisposable; if the field is absent, the using block receives null and
                    // does nothing.
                    using(IDisposable disposer = field?.GetValue(m_AmplitudesImageCache) as IDisposable)
                    {
                        // we do not do anything here, the disposer gets called by the using(...) statement
                    }
                }
                m_AmplitudesImageCache = null;
                //Create cache

                //Calc boundaries of draw
                double fUsedDrawWidth = viewRange.To - viewRange.From;
                // The cached span reaches 10% of the view width past each side, clipped to the
                // track, so small scrolls stay inside it. Example: view 1000..2000 on a track at
                // 0..5000 caches 900..2100 before scaling.
                double fRelativeStartTemp = Math.Max(TrackStart, viewRange.From - fUsedDrawWidth * 0.1) - TrackStart;
                double fRelativeEndTemp = Math.Min(TrackEnd, viewRange.To + fUsedDrawWidth * 0.1) - TrackStart;

                int nScaledStart = (int)(fRelativeStartTemp * fZoomFactorX);
                int nScaledEnd = (int)(fRelativeEndTemp * fZoomFactorX);

                int nCacheImageWidth = nScaledEnd - nScaledStart;

                //Save properties
                m_CacheParams = new CacheParemters(nScaledStart, nScaledEnd, nHeight, fZoomFactorX, pen);

                double fMillisecondsPerPixel = 1.0 / fZoomFactorX;
                // Number of amplitude entries that fall into one pixel column, at least 1; it
                // becomes the window for getMaxVolumeOfTimeslot, so zoomed-out views show the
                // peaks.
                int nMinInterval = (int)(fMillisecondsPerPixel / TrackConstants.TrackValueInterval);
                if (nMinInterval < 1)
                {
                    nMinInterval = 1;
                }

                double fHalfTrackHeight = nHeight / 2.0;

                float[] aScaledChannelAmplitudes = ScaledChannelAmplitudes;
                
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    if (aScaledChannelAmplitudes.Length > 0)
                    {
                        int nHalfTimelineHeight = nHeight / 2;
                        //Optimized drawing!
                        for (int nX = 0; nX < nCacheImageWidth; nX++)
                        {
                            // fT is the source time of pixel column nX, and dividing it by
                            // TrackValueInterval and rounding gives the nearest amplitude index;
                            // columns outside the array stay blank.
                            double fT = SourceStartTime + ((fMillisecondsPerPixel * (nX + nScaledStart)));

                            
                            //Find next Interval point
                            int nInterval = (int)(fT / TrackConstants.TrackValueInterval + 0.5);

                            if (nInterval >= 0 && (nInterval < aScaledChannelAmplitudes.Length))
                            {
                                double fTrackModifierVolumeFactor = getTrackModifierVolumeFactor(fT);

                                //Add up all related volumes in this timeslot (if timeslot is not accurate enough)
                                double fVolIntV = getMaxVolumeOfTimeslot(aScaledChannelAmplitudes, nInterval, nMinInterval);

                                // The line reaches from the centre by the volume times the fade
                                // factor times half the height in each direction, so an amplitude
                                // of 1 with no fade spans the full height.
                                fVolIntV *= fTrackModifierVolumeFactor * fHalfTrackHeight;

                                //Draw outward
                                dc.DrawLine(pen, new Point(nX, nHalfTimelineHeight - fVolIntV), new Point(nX, nHalfTimelineHeight + fVolIntV));
                            }
                        }
                    }
                }

                //Finish caching
                m_AmplitudesImageCache = new RenderTargetBitmap(nCacheImageWidth, nHeight, 96, 96, PixelFormats.Pbgra32);
                // Rendered at 96 DPI, so one pixel per device-independent unit; freezing makes the
                // bitmap read-only and usable from other threads.
                m_AmplitudesImageCache.Render(drawingVisual);

                if (m_AmplitudesImageCache.CanFreeze)
                {
                    m_AmplitudesImageCache.Freeze();
                }
            }

            //Return cached image
            nCacheOffsetX = m_CacheParams.CacheStart;
            // The caller gets the cached span's pixel offset and width, which can be wider than
            // the requested view, and places the image by that offset.
            nImageWidth = m_CacheParams.CacheEnd - m_CacheParams.CacheStart;
            return m_AmplitudesImageCache;
        }


        #endregion DrawOptimizedAmplitudes

        #region IDisposable
        /// <summary>
        /// Runs under a lock on the instance and releases the Uri only on the first call; later
        /// calls just keep the flag set.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                if (Uri != null)
                {
                    Uri.Dispose();
                }
                Uri = null;
            }
            m_bIsDisposed = true;
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        public virtual void Dispose()
        {
            DisposeInstance();
            // Suppressing finalization after an explicit Dispose keeps the finalizer from running
            // it again.
            GC.SuppressFinalize(this);
        }

        #endregion

        private bool m_bIsDisposed;
        private List<float> m_realChannelAmplitudes;
        /// <summary>
        /// Null means the scaled array must be rebuilt from m_realChannelAmplitudes on its next
        /// read.
        /// </summary>
        private float[] m_cachedChannelAmplitudes;
        private ObservableCollection<ITrackModifier> m_TrackModifier;
    }
}
