using System;
using System.Windows.Controls;
using Ash_Inet;
using Ash_Lang2.Interop;
using Codeman;
using Common;
using MusicStudio.Interfaces;
using FFMpeg = MusicStudio.Interop.FFmpeg;

namespace MusicStudio.Classes
{
	public class NormalizeProject : MusicTracksProject, IProject, ISelectedCodec, IOutputFormat
	{
		public NormalizeProject()
			: base()
		{
			AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_NORMALIZE);
		}

		#region IProject Members

		public override string ID
		{
			get
			{
				return "normalize";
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
			return new NormalizeWorker(this);
		}
		#endregion

		#region ICodec Members
		public ICodec Codec
		{
			get;
			set;
		}
		#endregion

		#region IOutputFormat Members
		public string OutputFormat
		{
			get;
			set;
		}
		#endregion

		#region ISelectedFolder
		/// <summary>
		/// Selected output folder.
		/// </summary>
		public Uri SelectedFolder
		{
			get;
			set;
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
				return Lang._("MusicStudio.classes.NormalizeProject.TracklistDescription", "Please add files to be normalized.");
			}
		}

		/// <summary>
		/// Called when project should load settings.
		/// </summary>
		/// <param name="baseID">Base registry key for project.</param>
		public override void Load(string baseID)
		{
			// "%SETTING%" in baseID is replaced to form one key per setting; the format falls back
			// to "%FILENAME%" when nothing is stored.
			this.OutputFormat = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), "%FILENAME%");
			String path = AppInfo.ValueStore.LoadString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
			// An empty stored path means no folder was saved, so SelectedFolder stays null instead
			// of building a Uri from "".
			if (path.Length > 0)
			{
				try
				{
					this.SelectedFolder = new Uri(path);
				}
				catch (System.UriFormatException)
				{
					// A malformed saved path is dropped rather than thrown, so a bad stored value
					// cannot stop the project from loading.
					this.SelectedFolder = null;
				}
			}
			else
				this.SelectedFolder = null;
		}

		/// <summary>
		/// Called when project should store settings.
		/// </summary>
		/// <param name="baseID">Base registry key for project</param>
		public override void Store(string baseID)
		{
			AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Format), this.OutputFormat);
			if (this.SelectedFolder != null)
			{
				// Saved as Uri text so that Load can parse it again with new Uri.
				AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), this.SelectedFolder.ToString());
			}
			else
			{
				// Writes "" for no folder, which Load reads back as null, so the two methods
				// round-trip the empty case.
				AppInfo.ValueStore.StoreString(baseID.Replace("%SETTING%", Constants.Registry_Output_Setting_Path), "");
			}
		}
		#endregion
	}
}
