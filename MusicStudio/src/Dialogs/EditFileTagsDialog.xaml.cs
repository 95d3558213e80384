/*
 * Shows a tag editor bound to a MusicTrack that is never one of the caller's tracks: UpdateTrack
 * binds a copy of the track, and UpdateMultipleTracks binds a new track filled with the values all
 * tracks share. The constructor shows, hides or locks each row by the editable and read-only
 * flags. The cover control reports its changes into the bound track and into m_bCoverChanged.
 * After the dialog is accepted, the static methods use reflection over the names from
 * getTagProperties to copy back only the properties the flags allow. They copy the cover only when
 * it changed, then call FireItSelfChanged on each updated track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Dialogs
{
    /// <summary>
    /// Edits the tags and the front cover of one track, or the album tags of several tracks at
    /// once. The dialog works on a copy; the values reach the tracks only when it is accepted.
    /// </summary>
    public partial class EditFileTagsDialog : BaseDialog, ICoverSearchDataProvider
    {
        /// <summary>
        /// Bit flags, combined with |, that choose the tag rows; FLAG_ALL sets all five.
        /// </summary>
        [Flags]
        public enum EditableTagsEnum
        {
            FLAG_None = 0,
            FLAG_TrackNumber = 1,
            FLAG_TrackTitle = 2,
            FLAG_TrackArtist = 4,
            FLAG_TrackCover = 8,
            /// <summary>The album tags (album, album artist, genre, year, disc, composer, comment, compilation).</summary>
            FLAG_MULTIPLE_ALBUM_TRACKS = 16,
            FLAG_ALL = FLAG_TrackNumber | FLAG_TrackTitle | FLAG_TrackArtist | FLAG_TrackCover | FLAG_MULTIPLE_ALBUM_TRACKS
        }

        private readonly MusicTrack m_editedTrack;
        /// <summary>
        /// Set by the next track button and read by UpdateTrack after the dialog closes.
        /// </summary>
        private bool m_bNextTrack;
        /// <summary>
        /// Set when the cover control reported a new cover; the static methods copy the cover back
        /// only then.
        /// </summary>
        private bool m_bCoverChanged;

        /// <summary>
        /// Tags in editableTags can be changed, those only in readOnlyTags are shown, the others
        /// are hidden.
        /// </summary>
        private EditFileTagsDialog(Window owner, MusicTrack editedTrack, EditableTagsEnum editableTags, EditableTagsEnum readOnlyTags, bool bCanEditNextTrack)
        {
            InitializeComponent();
            Owner = owner;
            m_editedTrack = editedTrack;
            // The bindings write straight into this track, which is the copy or the shared-values
            // track and never the caller's.
            DataContext = m_editedTrack;
            GenreBox.ItemsSource = AppInfo.GenreList;
            Title = Ash_Lang2.Interop.Lang._("MusicStudio.Dialogs.EditFileTagsDialog.Title", "Edit file tags");

            setTagRow(EditableTagsEnum.FLAG_TrackNumber, editableTags, readOnlyTags, TrackNumberLabel, TrackNumberBox);
            setTagRow(EditableTagsEnum.FLAG_TrackTitle, editableTags, readOnlyTags, TitleLabel, TitleBox);
            setTagRow(EditableTagsEnum.FLAG_TrackArtist, editableTags, readOnlyTags, ArtistLabel, ArtistBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, AlbumLabel, AlbumBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, AlbumArtistLabel, AlbumArtistBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, GenreLabel, GenreBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, YearLabel, YearBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, DiscNumberLabel, DiscNumberBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, ComposerLabel, ComposerBox);
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, CommentLabel, CommentBox);
            // The compilation check box has no label of its own.
            setTagRow(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS, editableTags, readOnlyTags, null, CompilationCheckBox);

            bool bCoverEditable = editableTags.HasFlag(EditableTagsEnum.FLAG_TrackCover);
            coverImage.Visibility = (bCoverEditable || readOnlyTags.HasFlag(EditableTagsEnum.FLAG_TrackCover)) ? Visibility.Visible : Visibility.Collapsed;
            // A read-only cover is shown but disabled.
            coverImage.IsEnabled = bCoverEditable;
            coverImage.CoverArt = m_editedTrack.FrontCover;
            coverImage.CoverSearchDataProvider = this;

            // Shown only when UpdateTrack passes in true; UpdateMultipleTracks always passes
            // false.
            NextTrackButton.Visibility = bCanEditNextTrack ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void setTagRow(EditableTagsEnum flag, EditableTagsEnum editableTags, EditableTagsEnum readOnlyTags, Label label, Control box)
        {
            // Editable wins: a flag in both sets gives an enabled row, and a flag in neither hides
            // both label and box.
            bool bEditable = editableTags.HasFlag(flag);
            Visibility visibility = (bEditable || readOnlyTags.HasFlag(flag)) ? Visibility.Visible : Visibility.Collapsed;
            if (label != null)
                label.Visibility = visibility;
            box.Visibility = visibility;
            box.IsEnabled = bEditable;
        }

        #region ICoverSearchDataProvider
        public string Artist
        {
            // The cover search uses the album artist and falls back to the track artist when that
            // is null or empty.
            get { return string.IsNullOrEmpty(m_editedTrack.AlbumArtist) ? m_editedTrack.Artist : m_editedTrack.AlbumArtist; }
        }

        public string AlbumName
        {
            get { return m_editedTrack.Album; }
        }
        #endregion

        private void coverImage_CoverChanged(object sender, EventArgs e)
        {
            // Compares the cover objects themselves, so setting the same object again is no
            // change.
            if (m_editedTrack != null && m_editedTrack.FrontCover != coverImage.CoverArt)
            {
                m_editedTrack.FrontCover = coverImage.CoverArt;
                // A cleared cover comes as an unchanged empty one; marked, it is deleted from the file.
                if (coverImage.CoverArt != null)
                    coverImage.CoverArt.HasChanged = true;
                m_bCoverChanged = true;
            }
        }

        private void NextTrackButton_Click(object sender, RoutedEventArgs e)
        {
            m_bNextTrack = true;
            // Accepts the dialog through the OK handler, so the edits are kept as they are for OK.
            m_okButton_MouseButtonUp(sender, e);
        }

        /// <summary>
        /// Edits one track. bCanEditNextTrack comes in true when a next track exists and goes out
        /// true when the user asked to go on with it.
        /// </summary>
        public static bool UpdateTrack(Window owner, ref MusicTrack track, ref bool bCanEditNextTrack, EditableTagsEnum editableTags, EditableTagsEnum readOnlyTags)
        {
            // With no track there is nothing to edit, and no next track is offered.
            if (track == null)
            {
                bCanEditNextTrack = false;
                return false;
            }

            // The dialog edits a copy made by the MusicTrack copy constructor, so a cancel leaves
            // the track untouched.
            MusicTrack copy = new MusicTrack(track);
            EditFileTagsDialog dialog = new EditFileTagsDialog(owner, copy, editableTags, readOnlyTags, bCanEditNextTrack);
            bool bResult = dialog.HandleShowModal();
            // A cancel always clears the next-track request.
            bCanEditNextTrack = bResult && dialog.m_bNextTrack;
            if (!bResult)
                return false;

            // Only the editable tags reach the track, and the cover only if it was changed.
            copyTags(copy, track, editableTags, dialog.m_bCoverChanged);
            track.FireItSelfChanged();
            return true;
        }

        /// <summary>
        /// Edits the tags of several tracks at once: a field shows a value only where all tracks
        /// agree, and a field the user changed is written into every track.
        /// </summary>
        public static bool UpdateMultipleTracks(Window owner, ref List<MusicTrack> tracks, EditableTagsEnum editableTags)
        {
            List<MusicTrack> editedTracks = tracks;
            if (editedTracks == null || editedTracks.Count == 0)
                return false;

            MusicTrack edited = new MusicTrack();
            Dictionary<System.Reflection.PropertyInfo, object> commonValues = new Dictionary<System.Reflection.PropertyInfo, object>();
            foreach (System.Reflection.PropertyInfo property in getTagProperties(editableTags))
            {
                object value = property.GetValue(editedTracks[0]);
                // A tag on which the tracks differ is shown empty: the default of its type, such
                // as 0 for a number type or null for a string.
                if (!editedTracks.All(t => Equals(property.GetValue(t), value)))
                    value = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
                // The shown value is stored so that, on accept, a field still equal to it counts
                // as untouched; a field left at the default, or set back to it, writes nothing.
                commonValues[property] = value;
                property.SetValue(edited, value);
            }
            // The cover is shown only when every track has the same cover as the first.
            if (editableTags.HasFlag(EditableTagsEnum.FLAG_TrackCover) && editedTracks.All(t => t.FrontCover == editedTracks[0].FrontCover))
                edited.FrontCover = editedTracks[0].FrontCover;

            EditFileTagsDialog dialog = new EditFileTagsDialog(owner, edited, editableTags, EditableTagsEnum.FLAG_None, false);
            if (!dialog.HandleShowModal())
                return false;

            foreach (KeyValuePair<System.Reflection.PropertyInfo, object> common in commonValues)
            {
                object value = common.Key.GetValue(edited);
                // Example: two tracks with disc numbers 1 and 2 show 0; left at 0, nothing is
                // written, and set to 3, both tracks get 3.
                if (Equals(value, common.Value))
                    continue;
                foreach (MusicTrack track in editedTracks)
                    common.Key.SetValue(track, value);
            }
            // A changed cover, including a cleared one, goes to every track.
            if (dialog.m_bCoverChanged)
                foreach (MusicTrack track in editedTracks)
                    track.FrontCover = edited.FrontCover;
            foreach (MusicTrack track in editedTracks)
                track.FireItSelfChanged();
            return true;
        }

        private static void copyTags(MusicTrack source, MusicTrack target, EditableTagsEnum editableTags, bool bCoverChanged)
        {
            foreach (System.Reflection.PropertyInfo property in getTagProperties(editableTags))
            {
                object value = property.GetValue(source);
                // Setters run only for values that differ, so unchanged tags keep their state.
                if (!Equals(value, property.GetValue(target)))
                    property.SetValue(target, value);
            }
            if (bCoverChanged)
                target.FrontCover = source.FrontCover;
        }

        private static IEnumerable<System.Reflection.PropertyInfo> getTagProperties(EditableTagsEnum editableTags)
        {
            List<string> names = new List<string>();
            if (editableTags.HasFlag(EditableTagsEnum.FLAG_TrackNumber))
                names.Add(nameof(MusicTrack.TrackNumber));
            if (editableTags.HasFlag(EditableTagsEnum.FLAG_TrackTitle))
                names.Add(nameof(MusicTrack.Title));
            if (editableTags.HasFlag(EditableTagsEnum.FLAG_TrackArtist))
                names.Add(nameof(MusicTrack.Artist));
            if (editableTags.HasFlag(EditableTagsEnum.FLAG_MULTIPLE_ALBUM_TRACKS))
                names.AddRange(new[] { nameof(MusicTrack.Album), nameof(MusicTrack.AlbumArtist), nameof(MusicTrack.Genre),
                                       nameof(MusicTrack.Year), nameof(MusicTrack.DiscNumber), nameof(MusicTrack.Composer),
                                       nameof(MusicTrack.Comment), nameof(MusicTrack.IsCompilation) });
            // The cover is not among these properties; it is copied on its own, and only when the
            // cover control changed it.
            return names.Select(n => typeof(MusicTrack).GetProperty(n));
        }
    }
}
