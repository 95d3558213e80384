using System;
using System.Diagnostics;

namespace Common.Trace
{
    /// <summary>
    /// Logs the managed memory of the process when started, and on exit the bytes allocated in
    /// total and the peak working set.
    /// </summary>
    public class AllocationTracker
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private static readonly AllocationTracker s_instance = new AllocationTracker();
        private bool m_initialized;

        public static AllocationTracker Instance
        {
            get { return s_instance; }
        }

        private AllocationTracker()
        {
        }

        public void Init()
        {
            if (m_initialized)
                return;
            m_initialized = true;
            log.Info("Managed memory at start: " + GC.GetTotalMemory(false) + " bytes");
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                log.Info("Allocated in total: " + GC.GetTotalAllocatedBytes() + " bytes, peak working set: " + Process.GetCurrentProcess().PeakWorkingSet64 + " bytes");
            };
        }
    }
}
