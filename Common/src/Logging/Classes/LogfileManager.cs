/*
 * Manages the application's log files in numbered session folders under a parent folder, by
 * default the temp path plus the application name. Initialize scans the existing five-digit
 * session folders into LogGeneration records sorted newest first and prunes old ones. It then
 * picks the next instance id, creates that session's folder and the application log, and registers
 * the log with Peru.LogManager. Later calls build module and crash file names from the session's
 * id, folder and time string, so they must follow Initialize. Other methods report or delete files
 * from the scanned generations, and read .NET Framework versions from the registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Peru;
using Common.Logging.Interfaces;
using String = System.String;

namespace Common.Logging.Classes
{
	public class LogfileManager : ILogfileManager
	{
		/// <summary>
		/// Passed to Peru.Log.CreateTextFileLog for each text log created here.
		/// </summary>
		private static readonly string BACKUPLOGFILE_MARKER = "_backup_";

		private string m_sLogFilePattern = "*Log_*";
		private string m_sCrashFilePattern = "*Crash_*";
		private string m_sParentPath;
		private int m_nMaxVersionFiles = 20;
		/// <summary>
		/// Earlier session folders found by CollectFiles, newest first; the current session's
		/// folder is created after the scan and is not in this list.
		/// </summary>
		private List<LogGeneration> m_Logs = new List<LogGeneration>();
		/// <summary>
		/// Names of the files created or named in this session; GetLogAndAllCrashes lists those
		/// that still exist.
		/// </summary>
		private List<String> aActualLogFiles = new List<String>();
		/// <summary>
		/// Counts crash files across all scanned generations, not those of the current session.
		/// </summary>
		private int m_nCrashLogCount = 0;
		private string m_sActualTargetPath;
		private string m_sActualId;
		private int m_nActualCrashCount;
		private string m_sTimeString;

		#region Singleton

		private static ILogfileManager _instance = null;
		/// <summary>
		/// Lazily created, with no locking around the null check.
		/// </summary>
		public static ILogfileManager Instance
		{
			get
			{
				if (_instance == null) {
					_instance = new LogfileManager();
				}

				return _instance;
			}
		}

		private LogfileManager() {

		}

		#endregion

		private string getCurrentTimestring()
		{
			return (System.DateTime.Now.ToString("yyyy-dd-MM_H-mm-ss-") + TimeManager.TimeMillis.ToString());
		}

		/// <summary>
		/// Example: with no targetPath, a temp path "C:\Temp\" and the name "App", logs go to
		/// "C:\Temp\App\" plus a session folder such as "00004\". A given targetPath is used as is,
		/// with only a trailing separator added.
		/// </summary>
		public void Initialize(string sApplicationName, string component, LogLevel level, string targetPath = null)
		{
			string sParentPath = string.IsNullOrEmpty(targetPath) ? System.IO.Path.GetTempPath() : targetPath;

			// make sure we have a slash at the end
			if(!sParentPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())){
				sParentPath += System.IO.Path.DirectorySeparatorChar;
			}

			// logfiles are placed in a sub-folder, if no specific target path was given
			if(string.IsNullOrEmpty(targetPath)) {
				m_sParentPath = sParentPath + sApplicationName + System.IO.Path.DirectorySeparatorChar;
			} else {
				m_sParentPath = sParentPath;
			}
			Peru.System.CreateFolder(Peru.Pathes.NativePathToUri(m_sParentPath), false);

			aActualLogFiles.Clear();
			m_nCrashLogCount = 0;

			// parse the version directories
			CollectFiles();

			// clean up old logs
			Cleanup();

			// Numbers the crash files written by LogException in this session.
			m_nActualCrashCount = 0;

			// hack for multi-instances, we try to open an instanceid subdir for a few times
			int nOpenLogfileRetries = 0;
			bool bLoggingInitialized = false;
			// Up to 10 attempts; an attempt fails only if listing the session folder throws
			// UnauthorizedAccessException, and a successful one leaves the loop through the break
			// below.
			while (!bLoggingInitialized && nOpenLogfileRetries < 10) {
				nOpenLogfileRetries++;
				int nActualInstanceId = GetNextInstanceId();
				// The id is zero-padded to five digits, which matches the "?????" pattern used
				// when scanning folders.
				m_sActualId = String.Format("{0:00000}", nActualInstanceId);
				m_sTimeString = getCurrentTimestring();
				m_sActualTargetPath = m_sParentPath + m_sActualId + System.IO.Path.DirectorySeparatorChar;
				Peru.System.CreateFolder(Peru.Pathes.NativePathToUri(m_sActualTargetPath), false);

				// access for the folder?
				try {
					var oDirInfo = new System.IO.DirectoryInfo(m_sActualTargetPath);
					oDirInfo.EnumerateFiles(m_sLogFilePattern);
					bLoggingInitialized = true;
				} catch (UnauthorizedAccessException) {
					continue;
				}

				break;
			}

			if (!bLoggingInitialized) {
				throw new Exception("could not create logfile");
			}

			// "applicationLog_" contains "Log_", so a later scan counts this file among the
			// generation's log files.
			String sFilenameToCreate = m_sActualTargetPath + "applicationLog_" + m_sActualId + "_" + m_sTimeString + ".txt";
			using (Peru.Log log = createPeruTextlogFile(sFilenameToCreate) ) {
				aActualLogFiles.Add(sFilenameToCreate);

				// A level without a case here leaves the log's default minimum level.
				switch (level) {
					case LogLevel.ERROR:
						log.MinLogLevel = Peru.Log.LogLevel.ERROR;
						break;

					case LogLevel.WARNING:
						log.MinLogLevel = Peru.Log.LogLevel.WARNING;
						break;

					case LogLevel.INFO:
						log.MinLogLevel = Peru.Log.LogLevel.INFO;
						break;

					case LogLevel.DEBUG:
						log.MinLogLevel = Peru.Log.LogLevel.DEBUG;
						break;
				}

				Peru.LogManager.Instance.addLog(component, log);
			}
		}

		/// <summary>
		/// Maps a release key onto the version labels returned below by comparing it against fixed
		/// thresholds, from highest to lowest.
		/// </summary>
		static string CheckFor45DotVersion(int releaseKey)
		{
			if (releaseKey >= 393273) {
				if (releaseKey == 393295 || releaseKey == 393297)
					return "4.6 or later";
				return "4.6 RC or later";
			}
			if ((releaseKey >= 379893))
				return "4.5.2 or later";
			if ((releaseKey >= 378675))
				return "4.5.1 or later";
			if ((releaseKey >= 378389))
				return "4.5 or later";
			// This line should never execute. A non-null release key should mean
			// that 4.5 or later is installed.
			return "No 4.5 or later version detected";
		}

		/// <summary>
		/// Builds an indented text tree, two spaces per level: a key with a Version value reports
		/// it, adding the SP value when Install is "1", plus a Release line with its version label.
		/// A key without a version is expanded into its subkeys recursively. Any exception, for
		/// example from a missing subkey, adds a marker instead of propagating. It returns "" for a
		/// null key or name.
		/// </summary>
		static string traverseDotNetRegKey(Microsoft.Win32.RegistryKey parentKey, string sKeyName, int nSubLevel = 1)
		{
			if (null == parentKey || null == sKeyName) {
				return "";
			}

			string sIndent = new String(' ', (nSubLevel*2));
			String sRetVal = sIndent + sKeyName;

			try {
				using (Microsoft.Win32.RegistryKey ndpKey = parentKey.OpenSubKey(sKeyName, false)) {

					// version?
					string sVersion = (string)ndpKey.GetValue("Version", "");
					if (!string.IsNullOrEmpty(sVersion)) {
						sRetVal += "  (Version: " + sVersion;
						if (ndpKey.GetValue("Install", "").ToString() == "1") {
							sVersion = ndpKey.GetValue("SP", "").ToString();
							if (!string.IsNullOrEmpty(sVersion)) {
								sRetVal += " SP" + sVersion;
							}
						}
						sRetVal += ")";

						// 4.5 or above?
						sVersion = ndpKey.GetValue("Release", "").ToString();
						if (!string.IsNullOrEmpty(sVersion)) {
							sIndent = new String(' ', ((nSubLevel+1)*2));
							sRetVal += "\n" + sIndent + "Release: " + sVersion;

							int nVersion;
							if (int.TryParse(sVersion, out nVersion)) {
								sRetVal += " (" + CheckFor45DotVersion(nVersion) + ")";
							}
						}
					}

					// no version, look in subkeys instead
					else {
						foreach (string sSubKeyName in ndpKey.GetSubKeyNames()) {
							sRetVal += "\n" + traverseDotNetRegKey(ndpKey, sSubKeyName, nSubLevel+1);
						}
					}
				}

			} catch( Exception ) {
				sRetVal += " (Exception @ check)";
			}

			return sRetVal;
		}

		void addDotNetVersionInfos(String component)
		{
			String sVersionInfos = "--------------\n.NET Framework\n--------------";
			try {
				sVersionInfos += "\nEnvironment Version = " + System.Environment.Version.ToString(4);
				sVersionInfos += "\nInstalled versions  =\n";

				// An empty machine name opens the local machine's LocalMachine hive.
				using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, "").OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\", false)) {

					if (null == ndpKey) {
						// If the NDP key is missing, nothing at all is logged.
						return;
					}

					foreach (string sKeyName in ndpKey.GetSubKeyNames()) {
						if (sKeyName.StartsWith("v")) {
							sVersionInfos += traverseDotNetRegKey(ndpKey, sKeyName) + "\n";
						}
					}
				}

				sVersionInfos += "--------------";
				// Each line is logged separately under the given component.
				foreach(String sInfoLine in sVersionInfos.Split('\n')) {
					Peru.LogManager.Instance.logInfo(component, sInfoLine);
				}

			} catch (Exception ex) {
				Peru.LogManager.Instance.logInfo(component, "Exception on .NET logging:" + System.Environment.NewLine + ex.ToString() + System.Environment.NewLine + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString());
			}
		}

		private Peru.Log createPeruTextlogFile(String sFilenameIn)
		{
			String sFilename = sFilenameIn;
			Peru.Log oLog = null;

			// hack for multi-instances, we try to open the filename with an unique 6-digit number for a few times
			bool bLoggingInitialized = false;
			int nLoggingRetries = 0;
			Random r = new Random();
			// Up to 10 attempts; after a failure it waits a random 0–249 ms and retries with a
			// random suffix from 100000 to 199999, so concurrent instances writing into the same
			// folder get different file names.
			while (!bLoggingInitialized && nLoggingRetries < 10) {
				nLoggingRetries++;

				try {
					oLog = Peru.Log.CreateTextFileLog(Peru.Pathes.NativePathToUri(sFilename), "lock", BACKUPLOGFILE_MARKER);
					if (oLog != null) {
						bLoggingInitialized = true;
					}
				} catch (Exception) {
					Thread.Sleep(r.Next(250));
					int six_digit_number = (int)(r.NextDouble() * 100000 + 100000);
					sFilename = m_sActualTargetPath + "applicationLog_" + m_sActualId + "_" + m_sTimeString + "_" + six_digit_number.ToString() + ".txt";
				}
			}

			if (!bLoggingInitialized) {
				throw new Exception("could not create logfile on application startup");
			}

			return oLog;
		}

        /// <summary>
        /// Depends on the id, folder and time string set by Initialize. The "Log_" infix matches
        /// the log file pattern used when scanning, so later sessions list the file as a log.
        /// </summary>
        public string CreateLogFilenameForModule(string sModuleName)
        {
            string sFilename = m_sActualTargetPath + sModuleName + "Log_" + m_sActualId + "_" + m_sTimeString + ".txt";
            aActualLogFiles.Add(sFilename);
            return sFilename;
        }

		/// <summary>
		/// The "Crash_" infix matches the crash pattern, so later sessions count the file in
		/// HasCrashes.
		/// </summary>
		public string CreateCrashlogFilenameForLibrary(string sLibraryName)
		{
            string sFilename = m_sActualTargetPath + sLibraryName + "Crash_" + m_sActualId + "_" + m_sTimeString + ".txt";
			aActualLogFiles.Add(sFilename);
			return sFilename;
		}

        public void LogException(Exception exception)
        {
            LogException(ExceptionLogger.getExceptionStringForLogging(exception));
		}

        /// <summary>
        /// Each call writes a new crash file, named by this session's crash counter: the first gets
        /// the library name "00000", giving "00000Crash_&lt;id&gt;_&lt;time&gt;.txt".
        /// </summary>
        public void LogException(string sText)
        {
            string nIDStr = String.Format("{0:00000}", m_nActualCrashCount);
            m_nActualCrashCount++;

            Peru.Log log = Peru.Log.CreateTextFileLog(Peru.Pathes.NativePathToUri(CreateCrashlogFilenameForLibrary(nIDStr)), "lock", BACKUPLOGFILE_MARKER);
            log.MinLogLevel = Peru.Log.LogLevel.INFO;
            log.logException("", sText);
        }

        /// <summary>
        /// Existing files named in this session come first; then, for each earlier generation
        /// (newest first), its crash files and then its log files. Without bGetAllLogs, only
        /// generations with at least one crash file are included.
        /// </summary>
        private string[] GetLogAndAllCrashes(bool bGetAllLogs)
        {
            List<string> aLogFiles = new List<string>();

            foreach (String sFilename in aActualLogFiles) {
                if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(sFilename))) {
                    aLogFiles.Add(sFilename);
                }
            }

            foreach (var oGeneration in m_Logs) {
                if (bGetAllLogs || oGeneration.crashFiles.Count>0) {
                    foreach (String sFilename in oGeneration.crashFiles) {
                        if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(sFilename))) {
                            aLogFiles.Add(sFilename);
                        }
                    }
                    foreach (String sFilename in oGeneration.logFiles) {
                        if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(sFilename))) {
                            aLogFiles.Add(sFilename);
                        }
                    }
                }
            }

            return aLogFiles.ToArray();
        }

        public string[] AllLogsAndAllCrashes()
        {
            return GetLogAndAllCrashes(true);
        }

        public string[] ActualLogAndAllCrashes()
        {
            return GetLogAndAllCrashes(false);
        }

        /// <summary>
        /// Deletion failures are ignored. The generation lists and crash count are left unchanged;
        /// the existence checks in GetLogAndAllCrashes keep deleted files out of its results.
        /// </summary>
        public void CleanupLastCrashes()
        {
            foreach (var oGeneration in m_Logs) {
                if (oGeneration.crashFiles.Count>0) {
                    foreach (String sFilename in oGeneration.crashFiles) {
                        try {
                            if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(sFilename))) {
                                Peru.System.DeleteFile(Peru.Pathes.NativePathToUri(sFilename));
                            }
                        } catch (Exception) {

                        }
                    }
                }
            }   
        }

		/// <summary>
		/// Reflects the scan made during Initialize, so crashes logged in the current session are
		/// not counted.
		/// </summary>
		public bool HasCrashes()
		{
			return (m_nCrashLogCount > 0);
		}

		class LogGeneration
		{
			public LogGeneration()
			{
				logFiles = new List<string>();
				crashFiles = new List<string>();
			}

			public DateTime creationTime;
			public int nInstanceId;
			public string ParentFolder;
			public List<String> logFiles;
			public List<String> crashFiles;
		}


        public ILog GetLog(String component)
        {
            return new Log(component);
        }

		/// <summary>
		/// Frame 1 is the calling method, so the logger is named after the full name of the
		/// caller's declaring type.
		/// </summary>
		public ILog GetCurrentClassLogger()
		{
			// get class type of the caller class, define the logger this way
			StackFrame oStackFrame = new StackFrame(1);
			System.Reflection.MethodBase method = oStackFrame.GetMethod();
			Type oType = method.DeclaringType;
			return GetLog(oType.ToString());
		}

		/// <summary>
		/// Entries are removed from the end of the list, the oldest first, down to index
		/// m_nMaxVersionFiles. Example: 25 entries with a maximum of 20 delete indices 24 to 21,
		/// leaving 21. A folder that cannot be deleted is still dropped from the list.
		/// </summary>
		private void Cleanup() {
			if (m_Logs.Count <= m_nMaxVersionFiles) {
				return;
			}

			// delete old logfiles, if needed
			for (int i = (m_Logs.Count-1); i > m_nMaxVersionFiles; i--) {
				try {
					var oDirInfo = new DirectoryInfo(m_Logs[i].ParentFolder);
					oDirInfo.Delete(true);
				} catch (Exception oException) {
					ExceptionLogger.getExceptionStringForLogging(oException);
				}

				m_Logs.RemoveAt(i);
			}
		}

		/// <summary>
		/// Returns -1 when a is newer, so sorting puts the newest generation first.
		/// </summary>
		private static int SortByDate(LogGeneration a, LogGeneration b)
		{
			return ( a.creationTime > b.creationTime ) ? -1 : 1;
		}

		/// <summary>
		/// The next id is one above the highest scanned id (ids 3 and 7 give 8, none gives 0),
		/// wrapping to 0 past 99999 so that it fits the five-digit folder names.
		/// </summary>
		private int GetNextInstanceId() {
			if (m_Logs.Count >= m_nMaxVersionFiles) {
				// delete old logfiles, if needed
				Cleanup();
			}

			int nActualId = -1;
			foreach (var log in m_Logs) {
				nActualId = Math.Max(nActualId, log.nInstanceId);
			}
			nActualId++;

			// begin again, round robin
			if (nActualId > 99999) {
				nActualId = 0;
			}

			return nActualId;
		}

		private void CollectFiles() {
			m_Logs.Clear();
			m_nCrashLogCount = 0;

			// dir info
			var oDirInfo = new DirectoryInfo(m_sParentPath);
			getLogdirectories(oDirInfo, "?????");

			// sort by creation date, so that the latest log comes on top
			m_Logs.Sort(SortByDate);
		}

		private void getLogdirectories(DirectoryInfo ParentDi, string sDirPattern) {
			foreach (var dir in ParentDi.EnumerateDirectories(sDirPattern)) {
				// The folder name is parsed as the instance id.
				int nInstanceId = Convert.ToInt32(dir.Name);
				LogGeneration oNewGeneration = new LogGeneration();
				oNewGeneration.creationTime = dir.CreationTimeUtc;
				oNewGeneration.ParentFolder = dir.FullName;
				if (!oNewGeneration.ParentFolder.EndsWith(Path.DirectorySeparatorChar.ToString())) {
					oNewGeneration.ParentFolder += Path.DirectorySeparatorChar;
				}
				oNewGeneration.nInstanceId = nInstanceId;

				// access rights for the folder?
				try {
					var oDirInfo = new DirectoryInfo(dir.FullName);
					foreach (var file in oDirInfo.EnumerateFiles(m_sLogFilePattern)) {
						oNewGeneration.logFiles.Add(file.FullName);
					}
					foreach (var file in oDirInfo.EnumerateFiles(m_sCrashFilePattern)) {
						m_nCrashLogCount++;
						oNewGeneration.crashFiles.Add(file.FullName);
					}
				} catch (UnauthorizedAccessException oException) {
					Peru.Debug.OutputDebugString("Exception in collectFiles(): " + ExceptionLogger.getExceptionStringForLogging(oException));
				}

				m_Logs.Add(oNewGeneration);
			}
		}
	}
}
