/*
 * Wraps a native audio CD record held in cdinfo_shared.dll and copies its data into managed
 * properties once, when the wrapper is built from a handle. Create makes a new native record from
 * a title, artist, date, country list and track map, then hands the handle to the constructor. The
 * constructor reads scalar fields, comma-separated lists, countries and track handles through the
 * P/Invoke getters. After that the properties are plain managed state: only AddBarcode writes back
 * to the native record, and it then refreshes BarCodes from that record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Peru;
using Peru.Interop;

namespace CdInfo.Interop
{
    public class AudioCDInfo : BaseObject
    {
        // Object lifetime

        public enum Source
        {
            /// <summary>
            /// Values go to and come from native code as a single byte, so each must fit in 0 to
            /// 255.
            /// </summary>
            Unknown = 0,
            CdStub = 1,
            FreeDB = 2,
            Discogs = 3,
            Custom = 4,
            MusicBrainz = 5
        }

        /// <summary>
        /// Each string is passed as a null-terminated UTF-16 pointer. A zero return means creation
        /// failed, and Create then returns null.
        /// </summary>
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_create(byte nSourceId, [MarshalAs(UnmanagedType.LPWStr)] string sTitle, [MarshalAs(UnmanagedType.LPWStr)] string sArtist, [MarshalAs(UnmanagedType.LPWStr)] string sDate, [MarshalAs(UnmanagedType.LPWStr)] string sCountries);
        
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_addTracklist(System.IntPtr pAudioCdInfo, int nNumTracks, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr), In] string[] aTitles, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr), In] string[] aArtists);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getTitle(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getDate(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getArtist(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getGenre(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_getRelevance(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern byte CDInfo_AudioCDInfo_getSourceID(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_getDiscNumber(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_getDiscCount(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getAllBarcodes(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getAllLabelNames(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getAllLabelCatalogueNumbers(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getAllCountryShortNames(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_getTrackCount(System.IntPtr pAudioCdInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfo_getTrack(System.IntPtr pAudioCdInfo, int nTrackIndex);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfo_addBarcode(System.IntPtr pAudioCdInfo, [MarshalAs(UnmanagedType.LPWStr)] string sBarcode);

        /// <summary>
        /// Returns null without calling native code when the title is null or empty, or when the
        /// track map is null or empty. It also returns null when native creation gives a zero
        /// handle. Keys are track titles and values are artists, so two tracks cannot share a
        /// title.
        /// </summary>
        public static AudioCDInfo Create(string title, string artist, string date, IDictionary<string, string> aTrackList, string countriesList = "XW", Source source = Source.Custom)
        {
            if(string.IsNullOrEmpty(title) || aTrackList == null || aTrackList.Count == 0) return null;

            var instance = CDInfo_AudioCDInfo_create((byte)source, title, artist, date, countriesList);
            if (instance == System.IntPtr.Zero) return null;

            // Titles and artists are paired by index, which relies on Keys and Values enumerating
            // in matching order, as Dictionary<TKey,TValue> does. For example, {Intro: A, Outro:
            // B} gives titles [Intro, Outro] and artists [A, B].
            var aTitles = aTrackList.Keys.ToArray();
            var aArtists = aTrackList.Values.ToArray();
            CDInfo_AudioCDInfo_addTracklist(instance, aTrackList.Count, aTitles, aArtists);

            // The new wrapper reads everything back from native code, so its properties show what
            // native code stored rather than the arguments as passed.
            return new AudioCDInfo(instance);
        }

        // Getters

        public AudioCDInfo(System.IntPtr _Instance = default(System.IntPtr)) : base(_Instance)
        {
            // With a zero handle nothing is read and the defaults stay: empty strings, Relevance
            // 100, SourceID Custom, disc 1 of 1 and empty lists.
            if (_Instance != System.IntPtr.Zero)
            {
                // Simple data
                
                Title = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getTitle(_Instance));
                Date = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getDate(_Instance));
                Artist = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getArtist(_Instance));
                Genre = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getGenre(_Instance));
                Relevance = CDInfo_AudioCDInfo_getRelevance(_Instance);                

                // A byte outside the defined enum values still casts without error and gives an
                // unnamed Source value.
                SourceID = (Source)CDInfo_AudioCDInfo_getSourceID(_Instance);              

                DiscNumber = CDInfo_AudioCDInfo_getDiscNumber(_Instance);
                DiscCount = CDInfo_AudioCDInfo_getDiscCount(_Instance);

                string sData = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getAllBarcodes(_Instance));
                // Barcodes, label names and catalogue numbers each arrive as one comma-separated
                // string. For example, " 123, ,456" becomes [123, 456].
                BarCodes = CreateListFromString(sData, ',');

                sData = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getAllLabelNames(_Instance));
                LabelNames = CreateListFromString(sData, ',');

                sData = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getAllLabelCatalogueNumbers(_Instance));
                LabelCatalogueNumbers = CreateListFromString(sData, ',');

                sData = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getAllCountryShortNames(_Instance));
                // Countries are split and trimmed like the other lists, but empty items are not
                // dropped, so every item reaches the AudioCdCountry constructor.
                if (sData.Length > 0)
                {
                    string[] lstCountryIds = sData.Split(',');
                    foreach (string sCountryShortName in lstCountryIds)
                    {
                        string sId = sCountryShortName.Trim();
                        try
                        {
                            // An exception from building one country is written to debug output,
                            // and only that item is skipped. A country equal to Country.All is
                            // also left out.
                            AudioCdCountry ctr = new AudioCdCountry(sId);
                            if (ctr != Country.All) Countries.Add(ctr);
                        }
                        catch (System.Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                    }
                }

                // Tracks
                int trackCount = CDInfo_AudioCDInfo_getTrackCount(_Instance);
                // Track handles are fetched by index from 0 to count minus 1. A zero handle is
                // skipped, so Tracks can be shorter than the native count and later tracks move to
                // lower indices.
                if (trackCount > 0)
                {
                    for (int i = 0; i < trackCount; ++i)
                    {
                        var pTrack = CDInfo_AudioCDInfo_getTrack(this.Instance, i);
                        if (pTrack != System.IntPtr.Zero)
                        {
                            Tracks.Add(new AudioTrackInfo(pTrack));
                        }
                    }
                }                
            }
        }

        // Properties

        public string DiscNumberString
        {
            get
            {
                // DiscNumber 2 and DiscCount 3 give "2/3". The values are not checked, so 0/0
                // prints as it is.
                return DiscNumber.ToString() + "/" + DiscCount.ToString();
            }
        }

        /// <summary>
        /// Never returns null. A null or empty input gives an empty list, and items that are empty
        /// after trimming are discarded, so "a,,b" gives [a, b].
        /// </summary>
        private static List<string> CreateListFromString(string sList, char separator = ',')
        {
            List<string> lstRet = new List<string>();
            if (string.IsNullOrEmpty(sList)) return lstRet;

            string[] asList = sList.Split(separator);
            foreach (string sItem in asList)
            {
                string sItemTrimmed = sItem.Trim();
                if(sItemTrimmed.Length > 0) lstRet.Add(sItemTrimmed);
            }

            return lstRet;
        }

        /// <summary>
        /// Returns false without a native call for a null or empty barcode. When native code
        /// returns 1, BarCodes is rebuilt from the record's full barcode list rather than appended
        /// to locally. Any other return leaves BarCodes unchanged.
        /// </summary>
        public bool AddBarcode(string barcode)
        {
            if (!string.IsNullOrEmpty(barcode))
            {
                if (CDInfo_AudioCDInfo_addBarcode(this.Instance, barcode) == 1)
                {
                    string sData = Utils.getStringFromIntPtr(CDInfo_AudioCDInfo_getAllBarcodes(this.Instance));
                    BarCodes = CreateListFromString(sData, ',');

                    return true;
                }                
            }

            return false;
        }

        // Track access

        public int TrackCount { get { return Tracks.Count; } }

        /// <summary>
        /// Indexes the managed Tracks list filled by the constructor, not native code. Returns null
        /// for an index below 0 or at or past Tracks.Count.
        /// </summary>
        public virtual AudioTrackInfo GetTrack(int trackIndex)
        {
            if(trackIndex < 0 || trackIndex >= Tracks.Count) return null;
            return Tracks[trackIndex];
        }
                
        /// <summary>
        /// These setters change only the managed copy; nothing in this class writes them to the
        /// native record.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public string Date { get; set; } = string.Empty;
        public string Artist { get; set; } = string.Empty;
        public string Genre { get; set; } = string.Empty;
        public int Relevance { get; set; } = 100;
        public Source SourceID { get; set; } = Source.Custom;
        public int DiscNumber { get; set; } = 1;
        public int DiscCount { get; set; } = 1;
        /// <summary>
        /// Callers can change the contents of these lists, but only this class and its subclasses
        /// can replace a list, as AddBarcode does for BarCodes.
        /// </summary>
        public List<string> BarCodes { get; protected set; } = new List<string>();
        public List<string> LabelNames { get; protected set; } = new List<string>();
        public List<string> LabelCatalogueNumbers { get; protected set; } = new List<string>();
        public List<AudioTrackInfo> Tracks { get; protected set; } = new List<AudioTrackInfo>();
        public List<AudioCdCountry> Countries { get; protected set; } = new List<AudioCdCountry>();
    }
}
