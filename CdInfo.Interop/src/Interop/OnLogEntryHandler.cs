using Peru;

namespace CdInfo.Interop
{
    //void OnLogEntry(Peru::Log::Level nLogLevel, const char* sComponent, const char* sText) const

    // public interface for user callback delegate
    // hides internal IntPtr types
    public delegate void OnLogEntryHandler(Log.LogLevel nLogLevel, string sComponent, string sText);
} // CdInfo.Interop
