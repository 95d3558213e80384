/*
 * Wraps a native list of CD records and exposes its items as AudioCDInfo wrappers built on demand.
 * Count is read from native code once, in the constructor, and is then kept in step by adding one
 * on each successful Add or InsertAt. toList builds and caches wrappers for items 0 to Count minus
 * 1. Add, InsertAt and Dispose dispose the cached wrappers and drop the cache, so the next toList
 * call rebuilds it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Peru;
using Peru.Interop;

namespace CdInfo.Interop
{
    public class AudioCDInfoList : BaseObject
    {
        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoList_getCount(System.IntPtr pResultList);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr CDInfo_AudioCDInfoList_getAt(System.IntPtr pRetriever, int nIndex);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoList_insertAt(System.IntPtr pResultList, int nIndex, System.IntPtr pAudioCDInfo);

        [DllImport("cdinfo_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        protected static extern int CDInfo_AudioCDInfoList_add(System.IntPtr pResultList, System.IntPtr pAudioCDInfo);
        
        public AudioCDInfoList(System.IntPtr _instance) : base(_instance)
        {
            if (_instance != System.IntPtr.Zero)
            {
                // A zero handle leaves Count at 0, so toList then returns an empty list.
                Count = CDInfo_AudioCDInfoList_getCount(_instance);
            }
        }

        public override void Dispose()
        {
            // Cached wrappers are disposed only while the handle is non-zero; base.Dispose runs in
            // every case.
            if (Instance != System.IntPtr.Zero)
            {
                Count = 0;

                if (m_aCDInfoList != null)
                {
                    foreach (AudioCDInfo cdInfoItem in m_aCDInfoList)
                    {
                        if (cdInfoItem != null) cdInfoItem.Dispose();
                    }
                    m_aCDInfoList.Clear();
                    m_aCDInfoList = null;
                }
            }        
            base.Dispose();
        }

        public bool IsValid { get => (Instance != System.IntPtr.Zero);}

        public int Count {get; protected set; }

        public bool InsertAt(int nIndex, AudioCDInfo audioCDInfo)
        {
            // Because nIndex must be below Count, this method cannot append at the end and always
            // fails on an empty list; Add covers those cases.
            if (Instance == System.IntPtr.Zero || audioCDInfo == null || nIndex < 0 || nIndex >= Count) return false;

            if (CDInfo_AudioCDInfoList_insertAt(Instance, nIndex, audioCDInfo.Instance) == 1)
            {
                ++Count;

                // The cache is the same list instance that toList returned, so callers still
                // holding it see it emptied, and its wrappers disposed.
                if (m_aCDInfoList != null)
                {
                    foreach (AudioCDInfo cdInfoItem in m_aCDInfoList)
                    {
                        if (cdInfoItem != null) cdInfoItem.Dispose();
                    }
                    m_aCDInfoList.Clear();
                    m_aCDInfoList = null;

                }
                return true;
            }
            return false;
        }

        public bool Add(AudioCDInfo audioCDInfo)
        {
            if (Instance == System.IntPtr.Zero || audioCDInfo == null) return false;

            if (CDInfo_AudioCDInfoList_add(Instance, audioCDInfo.Instance) == 1)
            {
                ++Count;

                if (m_aCDInfoList != null)
                {
                    foreach (AudioCDInfo cdInfoItem in m_aCDInfoList)
                    {
                        if (cdInfoItem != null) cdInfoItem.Dispose();
                    }
                    m_aCDInfoList.Clear();
                    m_aCDInfoList = null;

                }
                return true;
            }
            return false;
        }

        private List<AudioCDInfo> m_aCDInfoList;

        /// <summary>
        /// Returns the same instance on every call until Add, InsertAt or Dispose drops it. Items
        /// with a zero native handle are skipped, so the list can hold fewer than Count entries.
        /// </summary>
        public List<AudioCDInfo> toList()
        {
            if(m_aCDInfoList == null)
            {
                m_aCDInfoList = new List<AudioCDInfo>();
                if (Instance != System.IntPtr.Zero)
                {
                    // Simple data
                    m_aCDInfoList = new List<AudioCDInfo>();

                    for (int i = 0; i < Count; ++i)
                    {
                        var pItem = CDInfo_AudioCDInfoList_getAt(Instance, i);
                        if (pItem != System.IntPtr.Zero)
                        {
                            m_aCDInfoList.Add(new AudioCDInfo(pItem));
                        }
                    }
                }
            }

            return m_aCDInfoList;
        }

        /// <summary>
        /// Converting a null reference throws NullReferenceException, because toList is called on
        /// it.
        /// </summary>
        public static implicit operator List<AudioCDInfo>(AudioCDInfoList list) => list.toList();
    }
}
