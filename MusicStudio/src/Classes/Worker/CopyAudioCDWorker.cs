using System;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;

namespace MusicStudio.Classes.Worker
{
	/// <summary>
	/// One pass of copying an audio CD. RipTracks rips the checked tracks of the source disc into
	/// the project's buffer folder (the tracks then point at the ripped files); BurnCd burns those
	/// files onto the target disc.
	/// </summary>
	public class CopyAudioCDWorker : WorkerBase
	{
		public enum CopyWorkerAction
		{
			RipTracks,
			BurnCd
		}

		private readonly CopyAudioCDProject m_project;
		private readonly CopyWorkerAction m_action;
		private WorkerBase m_currentWorker;

		public CopyAudioCDWorker(CopyAudioCDProject project, CopyWorkerAction action)
		{
			m_project = project;
			m_action = action;
		}

		/// <summary>
		/// An abort is handed on to the pass that is running.
		/// </summary>
		public override bool Aborted
		{
			get { return base.Aborted; }
			set
			{
				base.Aborted = value;
				if (m_currentWorker != null)
					m_currentWorker.Aborted = value;
			}
		}

		protected override void DoExecute()
		{
			if (m_project == null)
				throw new ArgumentNullException("CopyAudioCDWorker - project = null");

			if (m_action == CopyWorkerAction.RipTracks)
				m_currentWorker = new RipAudioCDWorker(m_project);
			else
				m_currentWorker = new BurnAudioCDWorker(m_project);

			m_currentWorker.Progress += (progressType, progressText, progress) =>
			{
				fireProgress(progressType, progressText, progress);
				return !Aborted;
			};
			m_currentWorker.OnAskForContinue += (sMessage, nSecondsToAutoContinue) => DoAskForContinue(sMessage, nSecondsToAutoContinue);

			try
			{
				m_currentWorker.Execute();
			}
			finally
			{
				FailedFiles.AddRange(m_currentWorker.FailedFiles);
				DoneFiles.AddRange(m_currentWorker.DoneFiles);
				LogFileContent += m_currentWorker.LogFileContent;
				if (!string.IsNullOrEmpty(m_currentWorker.LastErrorUserMessage))
					LastErrorUserMessage = m_currentWorker.LastErrorUserMessage;
			}

			// The rip pass does not throw; its error is taken over here.
			if (m_currentWorker.LastError != null)
				throw m_currentWorker.LastError;

			// A rip pass that left failed tracks stops the copy with its message, as a rip error does.
			if (m_action == CopyWorkerAction.RipTracks && !Aborted && FailedFiles.Count > 0)
			{
				if (string.IsNullOrEmpty(LastErrorUserMessage))
					LastErrorUserMessage = Lang._("MusicStudio.Error.CouldNotProcessAllFiles.RipAudioCDWorker",
						"Could not rip all files from the disc. Please check the Log for details.");
				throw new Exception("CopyAudioCDWorker - not all tracks were ripped");
			}

			// Only a complete rip lets the next worker of the project burn the buffered files.
			if (m_action == CopyWorkerAction.RipTracks && !Aborted)
				m_project.AreTracksBuffered = true;
		}
	}
}
