/*
 * Wraps a disc description held by the native cdinfo library. Every member forwards to a StdCall
 * export, passing the handle read from the inherited Instance, so no disc data is kept on the
 * managed side. A disc can be created empty, from a trusted TOC string, from a pair of query
 * command strings, or from a JSON log. Tracks are then added one at a time, and the FreeDB disc ID
 * is either recomputed natively or assigned directly. Flags come back as ints that count as true
 * only when equal to 1, and strings come back as native pointers that Utils.getStringFromIntPtr
 * copies into managed strings.
 */
using System;
using System.Runtime.InteropServices;

namespace CdInfo.Interop
{
    /// <summary>
    /// Declares no fields. Its only state is the native handle in the base object, which
    /// constructors supply and members read through Instance.
    /// </summary>
    public class DiscInfo : Peru.BaseObject
    {
        #region DLL
        /// <summary>
        /// The TOC argument is marshalled as a UTF-16 wide string pointer. The returned handle is
        /// handed to the base object as is, and IsValid is how callers learn whether it is zero.
        /// </summary>
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_Create([MarshalAs(UnmanagedType.LPWStr)] string sTrustedToc);

        /// <summary>
        /// The two strings passed here are what GetQueryCommandOld and GetQueryCommandEx later read
        /// back from the same native object.
        /// </summary>
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_CreateOld([MarshalAs(UnmanagedType.LPWStr)] string sQueryCommandOld, [MarshalAs(UnmanagedType.LPWStr)] string sQueryCommandEx);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_CreateFromJson([MarshalAs(UnmanagedType.LPWStr)] string sJsonLogString);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_addTrack(IntPtr pDiscInfo, int nStartFrame, int nPreGap, int nFrames);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_updateFreeDBDiscID(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_setFreeDBDiscID(IntPtr pDiscInfo, uint nValue);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern uint CDInfo_DiscInfo_getFreeDBDiscID(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getTrackCount(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getTrackStart(IntPtr pDiscInfo, int nTrack);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getTrackPregap(IntPtr pDiscInfo, int nTrack);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getTrackFrames(IntPtr pDiscInfo, int nTrack);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getLastTrackEndOffset(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_getLengthSeconds(IntPtr pDiscInfo);

        /// <summary>
        /// A C# bool parameter without MarshalAs is marshalled as a four-byte Win32 BOOL holding 0
        /// or 1. The matching getters return int instead, and the properties compare that int to 1.
        /// </summary>
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_setHasHiddenTrackInPregap(IntPtr pDiscInfo, bool bValue);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_hasHiddenTrackInPregap(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_hasAppendedHiddenDataTrack(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_setHasAppendedHiddenDataTrack(IntPtr pDiscInfo, bool bValue);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_DiscInfo_hasTrustedToc(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern void CDInfo_DiscInfo_setHasTrustedToc(IntPtr pDiscInfo, bool bValue);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_getTrustedToc(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_getQueryCommandOld(IntPtr pDiscInfo);

        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_getQueryCommandEx(IntPtr pDiscInfo);

        /// <summary>
        /// The bPretty flag is forwarded unchanged. The returned pointer is only ever consumed
        /// through Utils.getStringFromIntPtr, which also takes ownership of it.
        /// </summary>
        [DllImport(Utils.DllName, CallingConvention = CallingConvention.StdCall)]
        protected static extern IntPtr CDInfo_DiscInfo_toJsonString(IntPtr pDiscInfo, bool bPretty);

        #endregion

        #region Members
        #endregion

        #region Methods
        /// <summary>
        /// Wraps an existing native handle without checking it. createFromJson uses this
        /// constructor after it has already rejected IntPtr.Zero.
        /// </summary>
        public DiscInfo(IntPtr _Instance) : base(_Instance)
        {
        }

        /// <summary>
        /// Creates through the same export as DiscInfo(string), with an empty TOC string.
        /// </summary>
        public DiscInfo() : base(CDInfo_DiscInfo_Create(""))
        {
        }

        public DiscInfo(string sTrustedToc) : base(CDInfo_DiscInfo_Create(sTrustedToc))
        {
        }

        public DiscInfo(string sQueryCommandOld, string sQueryCommandEx) : base(CDInfo_DiscInfo_CreateOld(sQueryCommandOld, sQueryCommandEx))
        {
        }

        /// <summary>
        /// Unlike the constructors, this factory returns null when the native side gives
        /// IntPtr.Zero, so callers test for null here rather than calling IsValid.
        /// </summary>
        public static DiscInfo createFromJson(string sJsonLogString)
        {
            IntPtr pObj = CDInfo_DiscInfo_CreateFromJson(sJsonLogString);
            if (pObj == IntPtr.Zero) return null;
            return new DiscInfo(pObj);
        }

        /// <summary>
        /// Only tests the handle for zero. Every other member passes Instance to native code
        /// whether or not this is true.
        /// </summary>
        public bool IsValid => Instance != IntPtr.Zero;

        public void AddTrack(int nStartFrame, int nPreGap, int nFrames)
        {
            CDInfo_DiscInfo_addTrack(Instance, nStartFrame, nPreGap, nFrames);
        }

        /// <summary>
        /// Each 64-bit value is narrowed with an (int) cast and sent to the same export as the int
        /// overload, so the values must fit in int. For example, a start frame of 150 passes
        /// through unchanged as 150.
        /// </summary>
        public void AddTrack(Int64 nStartFrame, Int64 nPreGap, Int64 nFrames)
        {
            CDInfo_DiscInfo_addTrack(Instance, (int)nStartFrame, (int)nPreGap, (int)nFrames);
        }

        /// <summary>
        /// Forwards to the native update. Afterwards, read FreeDBDiscID for the resulting value;
        /// assigning FreeDBDiscID instead stores a chosen value directly.
        /// </summary>
        public void UpdateFreeDBDiscID()
        {
            CDInfo_DiscInfo_updateFreeDBDiscID(Instance);
        }

        public uint FreeDBDiscID
        {
            get => CDInfo_DiscInfo_getFreeDBDiscID(Instance);
            set => CDInfo_DiscInfo_setFreeDBDiscID(Instance, value);
        }

        public int TrackCount => CDInfo_DiscInfo_getTrackCount(Instance);

        /// <summary>
        /// The track index is passed through with no managed range check against TrackCount, so the
        /// valid range is whatever the native export accepts.
        /// </summary>
        public int GetTrackStart(int nTrackIndex) => CDInfo_DiscInfo_getTrackStart(Instance, nTrackIndex);
        public int GetTrackPreGap(int nTrackIndex) => CDInfo_DiscInfo_getTrackPregap(Instance, nTrackIndex);
        public int GetTrackFrames(int nTrackIndex) => CDInfo_DiscInfo_getTrackFrames(Instance, nTrackIndex);

        public int LastTrackEndOffset => CDInfo_DiscInfo_getLastTrackEndOffset(Instance);

        public int LengthSeconds => CDInfo_DiscInfo_getLengthSeconds(Instance);

        public bool HasHiddenTrackInPreGap
        {
            // Only a native result of exactly 1 reads as true; 0, or any other value such as 2,
            // reads as false. The setter sends the bool as a Win32 BOOL.
            get => CDInfo_DiscInfo_hasHiddenTrackInPregap(Instance) == 1;
            set => CDInfo_DiscInfo_setHasHiddenTrackInPregap(Instance, value);
        }

        public bool HasAppendedHiddenDataTrack
        {
            // Reads with the same exact-1 test as HasHiddenTrackInPreGap, so only 1 means true.
            get => CDInfo_DiscInfo_hasAppendedHiddenDataTrack(Instance) == 1;
            set => CDInfo_DiscInfo_setHasAppendedHiddenDataTrack(Instance, value);
        }

        public bool HasTrustedToc
        {
            // Reads with the same exact-1 test, so only 1 means true.
            get => CDInfo_DiscInfo_hasTrustedToc(Instance) == 1;
            set => CDInfo_DiscInfo_setHasTrustedToc(Instance, value);
        }

        /// <summary>
        /// A zero pointer from native code becomes string.Empty, so an empty result cannot be told
        /// apart from an empty TOC string.
        /// </summary>
        public string GetTrustedToc() => Utils.getStringFromIntPtr(CDInfo_DiscInfo_getTrustedToc(Instance));

        /// <summary>
        /// Returns the first query string given to the two-string constructor, or string.Empty when
        /// the native pointer is zero.
        /// </summary>
        public string GetQueryCommandOld() => Utils.getStringFromIntPtr(CDInfo_DiscInfo_getQueryCommandOld(Instance));

        public string GetQueryCommandEx() => Utils.getStringFromIntPtr(CDInfo_DiscInfo_getQueryCommandEx(Instance));

        /// <summary>
        /// Serialises the native object; createFromJson accepts JSON in the same role of log
        /// string.
        /// </summary>
        public string ToJsonString(bool bPretty) => Utils.getStringFromIntPtr(CDInfo_DiscInfo_toJsonString(Instance, bPretty));
        #endregion
    }
} // CdInfo.Interop
