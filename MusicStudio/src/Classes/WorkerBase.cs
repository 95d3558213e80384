/*
 * Base for batch jobs. Execute resets the state of each run (file lists, error data and log text),
 * runs the derived DoExecute, and always clears temp data and forces a garbage collection
 * afterwards. Derived classes report through fireProgress, which throttles events and sets Aborted
 * when the handler returns false, and through DoAskForContinue. Assigning LastError counts the
 * error and appends its message to LogFileContent.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MusicStudio.Interfaces;
using System;
using System.Collections.Generic;

namespace MusicStudio.Classes
{
	public abstract class WorkerBase : IWorker
	{
        private List<string> failedFiles;
        private List<string> doneFiles;
        private string m_logFileContent = "";
        private Exception m_lastError;

		public WorkerBase()
		{
            failedFiles = new List<string>();
            doneFiles = new List<string>();
            this.DoThrowExceptionsOnExecute = true;
            this.FireProgressTimeoutMillis = 100;
            Aborted = false;
            NumLoggedErrors = 0;
		}

		~WorkerBase()
		{
            failedFiles = null;
            doneFiles = null;
        }

		public int FireProgressTimeoutMillis { get; set; }

		/// <summary>
		/// The lists are cleared in place, so references taken earlier from FailedFiles or
		/// DoneFiles show the new run's contents.
		/// </summary>
		public void Execute()
		{
			failedFiles.Clear();
            doneFiles.Clear();

            LastError = null;
            LastErrorUserMessage = null;
            NumLoggedErrors = 0;
            m_logFileContent = "";

			try
			{
				DoExecute();
			}
			catch (Exception ex)
			{
				this.LastError = ex;
                // Rethrows only when throwing is enabled and DoExecute left no user message.
                // Otherwise the exception stays in LastError and Execute returns normally, so
                // callers inspect LastError and LastErrorUserMessage.
                if (DoThrowExceptionsOnExecute && (LastErrorUserMessage == null || LastErrorUserMessage.Length < 1))
                {
                    log.Exception(ex);
					throw;
                }
			}
			finally
			{
				// Runs after both success and failure. WaitForPendingFinalizers after Collect lets
				// pending finalizers finish before Execute returns.
				MusicStudio.Interop.MusicStudio.ClearTempDataMemoryManager();
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		public event Types.ProgressHandler Progress;

		public event Types.WorkerContinueWarningHandler OnAskForContinue;

		protected abstract void DoExecute();

		/// <summary>
		/// Starting at -1 lets the first report through for any value except NaN.
		/// </summary>
		private double lastProgress = -1;
		protected void fireProgress(Types.ProgressType progressType, string progressText, double progress)
		{
			if (this.Progress != null)
			{
				// Forwards only steps of at least 0.005, or any move backwards. After 0.100, a
				// report of 0.103 is dropped, while 0.106 or 0.0 is sent. Text-only changes at the
				// same progress are dropped, NaN is never sent, and only forwarded reports can
				// change Aborted.
				if ((progress - lastProgress) >= 0.005 || progress < lastProgress)
				{
					lastProgress = progress;
					this.Aborted = !this.Progress(progressType, progressText, progress);
				}
			}
		}

		protected bool HasProgressListener()
		{
			return this.Progress != null;
		}

		/// <summary>
		/// With no handler, bDefaultResult is returned at once. Otherwise the handler decides and
		/// gets nSecondsToAutoContinue, but not the default.
		/// </summary>
		protected bool DoAskForContinue(string sMessage, int nSecondsToAutoContinue = 30, bool bDefaultResult = true)
		{
			if (this.OnAskForContinue == null)
				return bDefaultResult;

			return OnAskForContinue(sMessage, nSecondsToAutoContinue);
		}

		public virtual bool Aborted { get; set; }

        public bool DoThrowExceptionsOnExecute { get; set; }

		public string LogFileContent { get { return this.m_logFileContent; } protected set { m_logFileContent = value; } }

        public int NumLoggedErrors { get; protected set; }

        public List<string> FailedFiles
        {
            get { return failedFiles; }
        }

        public List<string> DoneFiles
        {
            get { return doneFiles; }
        }

        public string LastErrorUserMessage { get; protected set; }

        public virtual Exception LastError
        {
            get
            {
                return m_lastError;
            }
            protected set
            {
                // Assigning the same exception again does nothing, so it is counted once. Each new
                // non-null error increments NumLoggedErrors and appends its message and a newline
                // to LogFileContent, unless LogFileContent was set to null. Assigning null only
                // clears the error.
                if (m_lastError == value)
                    return;

                m_lastError = value;

                if (m_lastError != null)
                {
                    NumLoggedErrors++;
                    if (m_logFileContent != null)
                    {
                        m_logFileContent = m_logFileContent + m_lastError.Message + System.Environment.NewLine;
                    }
                }
            }
        }

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
