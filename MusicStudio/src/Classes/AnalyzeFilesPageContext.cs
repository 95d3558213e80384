/*
 * Exposes the result of an audio file analysis to a page through bindable properties: six category
 * counts read live from the current AnalyzeAudioFilesProject, a flag per count, and a text chosen
 * by each count. Every value is computed on each read, so bindings refresh only when TriggerUpdate
 * raises change notifications, which SetProject does whenever the project changes. Without a
 * project every count is 0. In design mode, fixed sample counts are returned instead.
 */
using System;
using System.Runtime.CompilerServices;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Projects;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes
{
    internal class AnalyzeFilesPageContext : BaseBindingItem
    {
        /// <summary>
        /// Null until SetProject receives an AnalyzeAudioFilesProject; any other IProject also
        /// leaves it null.
        /// </summary>
        private AnalyzeAudioFilesProject m_project;

        public AnalyzeFilesPageContext()
        {
            this.m_project = null;
        }

        /// <summary>
        /// Passing the same reference again returns without notifying. A project of another type is
        /// stored as null, so every count reads 0 and FilesOkCaption takes its failed branch.
        /// </summary>
        public void SetProject(IProject project)
        {
            if (project == this.m_project)
                return;

            this.m_project = project as AnalyzeAudioFilesProject;
            this.TriggerUpdate();
        }

        /// <summary>
        /// Raises change notifications for all derived properties. Call it after the project's
        /// track lists change, since the getters read those lists on demand. The names are plain
        /// strings, so renaming a property means updating its string here too.
        /// </summary>
        public void TriggerUpdate()
        {
            this.OnPropertyChanged("NumTracks");
            this.OnPropertyChanged("HasTracks");
            this.OnPropertyChanged("NumTracksOk");
            this.OnPropertyChanged("HasTracksOk");
            this.OnPropertyChanged("FilesOkCaption");
            this.OnPropertyChanged("FilesOkText");
            this.OnPropertyChanged("NumTracksWithMissingTags");
            this.OnPropertyChanged("HasTracksWithMissingTags");
            this.OnPropertyChanged("FilesWithMissingTagsText");
            this.OnPropertyChanged("NumTracksWithWrongExtension");
            this.OnPropertyChanged("HasTracksWithWrongExtension");
            this.OnPropertyChanged("FilesWithWrongExtensionText");
            this.OnPropertyChanged("NumTracksWithWrongCoversInTags");
            this.OnPropertyChanged("HasTracksWithWrongCoversInTags");
            this.OnPropertyChanged("FilesWithWrongCoversInTagsText");
            this.OnPropertyChanged("NumTracksWithControlCharactersInTags");
            this.OnPropertyChanged("HasTracksWithControlCharactersInTags");
            this.OnPropertyChanged("FilesWithControlCharactersInTagsText");
            this.OnPropertyChanged("NumUnsupportedFiles");
            this.OnPropertyChanged("HasUnsupportedFiles");
            this.OnPropertyChanged("UnsupportedFilesText");
        }

        public AnalyzeAudioFilesProject Project
        {
            get
            {
                return this.m_project;
            }
        }

        public bool HasTracks
        {
            get
            {
                return this.NumTracks > 0;
            }
        }

        public bool HasTracksOk
        {
            get
            {
                return this.NumTracksOk > 0;
            }
        }

        /// <summary>
        /// Chooses one of three outcomes from the OK count against NumTracks: all files OK and at
        /// least one gives the success text, some OK gives the partial text, and none OK, including
        /// no files at all, gives the failed text. With the design-mode counts, 7 OK of 18 gives
        /// the partial text.
        /// </summary>
        public string FilesOkCaption
        {
            get
            {
                int fileCount = this.NumTracksOk;
                if (fileCount > 0 && fileCount == this.NumTracks)
                    return Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.Success", "Success!");
                else if (fileCount > 0)
                    return Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.PartialSuccess", "Partial Success!");
                else
                    return Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.Caption.FilesOk.Failed", "Failed!");
            }
        }

        /// <summary>
        /// Has no one-file branch, so a single passing file still uses the counted text. A positive
        /// count fills both placeholders: 7 and 18 give 7 of 18 files have passed all tests
        /// successfully.
        /// </summary>
        public string FilesOkText
        {
            get
            {
                int fileCount = this.NumTracksOk;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesOkText.NoTrack", "No file has passed all tests successfully.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesOkText.Tracks", "%NUMFILES% of %NUMALLFILES% files have passed all tests successfully.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                    sResult = sResult.Replace("%NUMALLFILES%", this.NumTracks.ToString());
                }
                return sResult;
            }
        }

        public bool HasTracksWithMissingTags
        {
            get
            {
                return this.NumTracksWithMissingTags > 0;
            }
        }

        /// <summary>
        /// Picks one of three texts by count: zero or less, exactly one, or more. Only the last
        /// fills %NUMFILES%, so a count of 5 reads 5 files do not include all important file tags.
        /// The other category texts below follow the same pattern.
        /// </summary>
        public string FilesWithMissingTagsText
        {
            get
            {
                int fileCount = this.NumTracksWithMissingTags;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.NoTrack", "None of the analyzed files is missing an important file tag.");
                }
                else if (fileCount == 1)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.OneTrack", "One file does not include all important file tags.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithMissingTagsText.Tracks", "%NUMFILES% files do not include all important file tags.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                }
                return sResult;
            }
        }

        /// <summary>
        /// This flag, like the other Has properties, is true exactly when its count is above zero,
        /// matching the non-zero branches of the related text.
        /// </summary>
        public bool HasTracksWithWrongCoversInTags
        {
            get
            {
                return this.NumTracksWithWrongCoversInTags > 0;
            }
        }

        public string FilesWithWrongCoversInTagsText
        {
            get
            {
                int fileCount = this.NumTracksWithWrongCoversInTags;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.NoTrack", "None of the analyzed files have damaged cover images.");
                }
                else if (fileCount == 1)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.OneTrack", "One file has damaged cover images.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongCoversInTagsText.Tracks", "%NUMFILES% files have damaged cover images.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                }
                return sResult;
            }
        }

        public bool HasTracksWithControlCharactersInTags
        {
            get
            {
                return this.NumTracksWithControlCharactersInTags > 0;
            }
        }

        /// <summary>
        /// With the design-mode count of 1, this takes the one-file branch.
        /// </summary>
        public string FilesWithControlCharactersInTagsText
        {
            get
            {
                int fileCount = this.NumTracksWithControlCharactersInTags;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.NoTrack", "None of the analyzed files have a file tag with hidden or not allowed signs.");
                }
                else if (fileCount == 1)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.OneTrack", "One file does include file tags with hidden or not allowed signs.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithControlCharactersInTagsText.Tracks", "%NUMFILES% files do include file tags with hidden or not allowed signs.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                }
                return sResult;
            }
        }

        public bool HasTracksWithWrongExtension
        {
            get
            {
                return this.NumTracksWithWrongExtension > 0;
            }
        }

        /// <summary>
        /// With the design-mode count of 3, this fills %NUMFILES% with 3.
        /// </summary>
        public string FilesWithWrongExtensionText
        {
            get
            {
                int fileCount = this.NumTracksWithWrongExtension;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.NoTrack", "All analyzed files have the right file extension.");
                }
                else if (fileCount == 1)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.OneTrack", "For one file, the file extension does not match with the included music.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.FilesWithWrongExtensionText.Tracks", "For %NUMFILES% files, the file extension does not match with the included music.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                }
                return sResult;
            }
        }

        public bool HasUnsupportedFiles
        {
            get
            {
                return this.NumUnsupportedFiles > 0;
            }
        }

        /// <summary>
        /// Same three-way choice by count as the other category texts.
        /// </summary>
        public string UnsupportedFilesText
        {
            get
            {
                int fileCount = this.NumUnsupportedFiles;
                string sResult = "";
                if (fileCount <= 0)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.NoTrack", "No analyzed file has an error or unsupported format.");
                }
                else if (fileCount == 1)
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.OneTrack", "One analyzed file has an unsupported format, is missing or an error we can not solve yet.");
                }
                else
                {
                    sResult = Lang.@_("MusicStudio.Pages.AnalyzeFilesPage.UnsupportedFilesText.Tracks", "%NUMFILES% analyzed files have an unsupported format, are missing or an error we can not solve yet.");
                    sResult = sResult.Replace("%NUMFILES%", fileCount.ToString());
                }
                return sResult;
            }
        }

        /// <summary>
        /// Sum of the six category counts, so a file held in more than one category list is counted
        /// once per list. HasTracks, FilesOkCaption and FilesOkText all depend on this total. In
        /// design mode it is 7+5+2+1+3+0 = 18.
        /// </summary>
        public int NumTracks
        {
            get
            {
                return this.NumTracksOk +
                    this.NumTracksWithMissingTags +
                    this.NumTracksWithWrongCoversInTags +
                    this.NumTracksWithControlCharactersInTags +
                    this.NumTracksWithWrongExtension +
                    this.NumUnsupportedFiles;
            }
        }

        /// <summary>
        /// Design mode returns a fixed sample value so the designer shows filled-in text. At run
        /// time the count is the size of the project's list, or 0 without a project. The five
        /// counts below follow the same order of checks.
        /// </summary>
        public int NumTracksOk
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 7;

                if (this.m_project == null)
                    return 0;

                return this.m_project.Tracks_Ok.Count;
            }
        }

        public int NumTracksWithMissingTags
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 5;

                if (this.m_project == null)
                    return 0;

                return this.m_project.Tracks_MissingTags.Count;
            }
        }

        public int NumTracksWithWrongCoversInTags
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 2;

                if (this.m_project == null)
                    return 0;

                return this.m_project.Tracks_TagsWithWrongCovers.Count;
            }
        }

        public int NumTracksWithControlCharactersInTags
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 1;

                if (this.m_project == null)
                    return 0;


                return this.m_project.Tracks_TagsWithWrongSigns.Count;
            }
        }

        public int NumTracksWithWrongExtension
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 3;

                if (this.m_project == null)
                    return 0;

                return this.m_project.Tracks_WrongExtension.Count;
            }
        }

        /// <summary>
        /// Design mode returns 0 here, so the designer shows the unsupported-files text in its none
        /// branch.
        /// </summary>
        public int NumUnsupportedFiles
        {
            get
            {
                if (BaseBindingItem.IsInDesignMode)
                    return 0;

                if (this.m_project == null)
                    return 0;

                return this.m_project.UnsupportedFiles.Count;
            }
        }
    }
}
