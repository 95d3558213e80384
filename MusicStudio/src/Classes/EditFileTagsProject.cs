using System.Windows.Controls;
using Ash_Inet;
using Ash_Lang2.Interop;
using Codeman;
using Common;
using MusicStudio.Interfaces;
using FFMpeg = MusicStudio.Interop.FFmpeg;

namespace MusicStudio.Classes
{
	/// <summary>
	/// Tag editing project; Load and Store persist nothing, so every session starts without saved
	/// output settings.
	/// </summary>
	public class EditFileTagsProject : MusicTracksProject, IProject
	{
		public EditFileTagsProject()
			: base()
		{
			AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_EDITFILETAGS);
			// Set after the base constructor has run, so any base setup that reads editFileTags
			// still sees its default value.
			this.editFileTags = true;
		}

		#region IProject Members

		public override string ID
		{
			get
			{
				// Stable project key, not display text; changing it separates the project from
				// anything already keyed by this ID.
				return "editfilestags";
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();
		}

		/// <summary>
		/// Called when Wizard wants to navigate to a new project page.
		/// </summary>
		/// <param name="nextPage">True, if navigating to the next page. False, if navigating to the previous page.</param>
		/// <param name="page">The current page. This is null, if the current page does not support this function.</param>
		/// <returns>If Wizard is allowed to navigate to the new page.</returns>
		public override bool CanLeavePage(bool nextPage, IWizardPage page)
		{
			return base.CanLeavePage(nextPage, page);
		}

		public override IWorker CreateWorker()
		{
			// Each call returns a new worker bound to this project, so the worker reads the
			// project's current state.
			return new EditFileTagsWorker(this);
		}
		#endregion

		#region MusicTracksProject Members

		/// <summary>
		/// Text for the tracks page.
		/// </summary>
		public override object TracklistDescription
		{
			get
			{
				return Lang._("MusicStudio.classes.EditFileTagsProject.TracklistDescription", "Please add the files you want to tag.");
			}
		}

		/// <summary>
		/// Called when project should load settings.
		/// </summary>
		/// <param name="baseID">Base registry key for project.</param>
		public override void Load(string baseID)
		{
			//Nothing to do at the moment.
		}

		/// <summary>
		/// Called when project should store settings.
		/// </summary>
		/// <param name="baseID">Base registry key for project</param>
		public override void Store(string baseID)
		{
			//Nothing to do at the moment.
		}
		#endregion

		
	}
}
