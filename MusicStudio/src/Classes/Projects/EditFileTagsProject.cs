/*
 * Turns the shared music-tracks project into a tag-editing one. The constructor sets editFileTags
 * and loads playlists as unique files. OnTrackLoaded drops any track whose file type cannot carry
 * tags before the base class sees it. CreateWorker hands the project to an EditFileTagsWorker, and
 * Load and Store save no settings.
 */
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Interfaces;
using MusicStudio.Pages;
using Ash_Lang2.Interop;
using System.Runtime.CompilerServices;
using Common;

namespace MusicStudio.Classes.Projects
{
	/// <summary>
	/// Represents a "Edit File Tags" project.
	/// </summary>
	public class EditFileTagsProject : MusicTracksProject
	{
		#region Constructor
		/// <summary>
		/// Initialize the component.
		/// </summary>
		public EditFileTagsProject() : base()
		{
			// define how the tracks should be handled.
			editFileTags = true;
			HandlePlaylists = MusicStudio.Interfaces.PlaylistHandling.LoadUniqueFiles;
		}
		#endregion
		
		#region Public overridden properties
		public override string ID
		{
			get { return "editfilestags"; }
		}
		#endregion
		
		#region Public overridden methods
		public override void CleanUp()
		{
			base.CleanUp();
		}

		/// <summary>
		/// A track without tag support returns false before base.OnTrackLoaded is called. Every
		/// other track gets whatever the base class returns.
		/// </summary>
		protected override bool OnTrackLoaded(MusicTrack track)
		{
            // ignore tracks of non-supported types!
            if (! track.SupportsFileTags) {
                return false;
            }

            return base.OnTrackLoaded(track);
		}

		/// <summary>
		/// Adds no checks of its own, so the result always equals base.CanLeavePage.
		/// </summary>
		public override bool CanLeavePage(bool nextPage, IWizardPage page)
		{
			if (base.CanLeavePage(nextPage, page) == false)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Creates the worker that executes the project.
		/// </summary>
		public override IWorker CreateWorker()
		{
			return new MusicStudio.Classes.Worker.EditFileTagsWorker(this, true);
		}
		#endregion

		#region Public overridden properties
		public override object TracklistDescription
		{
			get { return Lang._("MusicStudio.classes.EditFileTagsProject.TracklistDescription", "Please add the files you want to tag."); }
		}

		/// <summary>
		/// Load and Store are empty, so no settings carry over from one run of this project to the
		/// next.
		/// </summary>
		public override void Load(string baseID)
		{
		}
		
		public override void Store(string baseID)
        {
        }
		#endregion
	}
}
