/*
 * Defines the log level scale and the log file manager contract. The manager is set up with an
 * application name, a component, a level and an optional target path. It names log and crash
 * files, queries and cleans up crashes, hands out loggers per component or for the current class,
 * and logs exceptions.
 */
using System;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Common.Logging.Interfaces
{
    /// <summary>
    /// Ordered from ERROR at 0 to DEBUG at 3.
    /// </summary>
    public enum LogLevel
    {
        ERROR = 0,
        WARNING,
        INFO,
        DEBUG
    }

    public interface ILogfileManager
    {
        void Initialize(string sApplicationName, string component, LogLevel level, string targetPath = null);

        string CreateLogFilenameForModule(string sModuleName);
        string CreateCrashlogFilenameForLibrary(string sLibraryName);
        bool HasCrashes();
        /// <summary>
        /// AllLogsAndAllCrashes and ActualLogAndAllCrashes both return file lists as string arrays.
        /// </summary>
        string[] AllLogsAndAllCrashes();
        string[] ActualLogAndAllCrashes();
        void CleanupLastCrashes();

        ILog GetLog(string component);
        ILog GetCurrentClassLogger();

        void LogException(Exception exception);
        void LogException(string sText);


    }
}
