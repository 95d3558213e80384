// Stand-in for the maker's AppAnalytics library (not rebuilt): no analytics session ever runs and nothing is sent.
using System;

namespace AppAnalytics.Interop
{
    public class Analytics : Peru.BaseObject
    {
        public Analytics(IntPtr nativeSession) : base(nativeSession) { }

        public bool isSessionRunning() => false;

        public void recordScreenView(string screenName) { }
    }
}
