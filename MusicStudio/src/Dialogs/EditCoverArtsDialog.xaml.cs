/*
 * Lets the user edit a track's cover artworks on a copy of the track that is bound as the
 * DataContext. The previous and next buttons move between the copy's available cover types. One
 * shared click handler dispatches on the button's Tag to load a file, run an internet search or
 * clear the cover, and stores the result as the copy's current cover. CoverArts and
 * CurrentCoverType expose the copy's state to callers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using MusicStudio.Interop.Classes;

using MusicStudio.Classes;
using MusicStudio.Dialogs;
using MusicStudio.Interfaces;


namespace MusicStudio.Dialogs
{
public partial class EditCoverArtsDialog : BaseDialog
{
    /// <summary>
    /// Working copy of the caller's track; every read and edit in this dialog goes through it.
    /// </summary>
    private MusicTrack m_track;
    private readonly ICoverSearchDataProvider m_coverSearchDataProvider;



    //***************************************************************************
    public EditCoverArtsDialog(Window owner,
                               ICoverSearchDataProvider coverSearchDataProvider,
                               MusicTrack track,
                               bool bIsInAddMode
                              )
    {
        this.InitializeComponent();

        this.Owner        = owner;
        BlurMainWindow    = false;

        m_coverSearchDataProvider = coverSearchDataProvider;
        // Without a provider, the search button is collapsed and its Auto-sized column shrinks to
        // zero width, so the "inet" path cannot be triggered from the UI.
        if (m_coverSearchDataProvider == null)
        {
            InternetSearchButton.Visibility = Visibility.Collapsed;
            InternetSearchColumn.Width      = new GridLength(1, GridUnitType.Auto);
        }


        m_track = new MusicTrack(track);    // Work on a copy of the track that can be discarded

        // This must run after the copy is made, because CoverArts reads from m_track; null entries
        // are skipped.
        foreach (var oPair in this.CoverArts)   // MAKE SURE WE DON'T RE-SAVE IMAGES THAT ARE ALREADY SAVED
        {
            if (oPair.Value != null)
                oPair.Value.HasChanged = false;
        }

        if (bIsInAddMode == true)          // Add Mode, don't select any cover type => the Add/Edit dialog should check the selected cover type to perform the appropriate operation
        {
            // COVERARTTYPE_ERROR doubles as "no type selected": the action handler refuses to work
            // until a real type is chosen.
            m_track.CurrentCoverType = CoverArtWork.Types.COVERARTTYPE_ERROR;
        }

        this.DataContext = m_track;
    }

    //***************************************************************************
    ~EditCoverArtsDialog()
    {
        m_track = null;
    }


    //***************************************************************************
    public Dictionary<CoverArtWork.Types, TrackCoverArtWork> CoverArts { get { return m_track?.CoverArts; } }
    public CoverArtWork.Types                                CurrentCoverType { get { return m_track?.CurrentCoverType ?? CoverArtWork.Types.COVERARTTYPE_ERROR; } }


    //***************************************************************************
    private void EditCoverArtsDialog_ControlButton_Click(object sender, RoutedEventArgs e)
    {
        // Clicks arriving while the dialog is disabled are ignored.
        if (this.IsEnabled == false)
            return;

        // In add mode, for example, every action button shows this message and moves focus to the
        // type combo until the user picks a type.
        if (m_track.CurrentCoverType == CoverArtWork.Types.COVERARTTYPE_ERROR)
        {
            MusicStudioMessagebox.ShowMessage(this, Ash_Lang2.Interop.Lang._("MusicStudio.Messages.Information.Caption", "Information"),
                                                    Ash_Lang2.Interop.Lang._("MusicStudio.Dialogs.EditCoverArtsDialog.Message.NoCoverTypeSelected", "Please select the type of the cover artwork first."),
                                                    false);
            CoverTypeCombo.Focus();
            return;
        }

        Button b = sender as Button;
        if (b == null)
            return;

        // A missing or empty Tag ends the handler; only "file", "inet" and "clear" produce a
        // cover, and any other Tag leaves the cover unchanged.
        string strTag = b.Tag as string;
        if (strTag == null || strTag.Length < 1)
            return;


        TrackCoverArtWork trackCoverArtWork = null;

        if (strTag == "file")
            trackCoverArtWork = TrackCoverArtWork.CreateFromLoadedFile(Utils.FindAnchestor<Window>(this, false), m_track.CurrentCoverType);

        else if (strTag == "inet")
            trackCoverArtWork = TrackCoverArtWork.CreateFromInternetSearch(Utils.FindAnchestor<Window>(this, false), m_coverSearchDataProvider, m_track.CurrentCoverType);

        else if (strTag == "clear")
            trackCoverArtWork = new TrackCoverArtWork(m_track.CurrentCoverType, true);


        // A null result from loading or searching leaves the current cover as it was.
        if (trackCoverArtWork != null)
            m_track.CurrentCover = trackCoverArtWork;
    }

    //***************************************************************************
    private void PrevCoverButton_Click(object sender, RoutedEventArgs e)
    {
        // A null track, or an ERROR result from PrevAvailableCoverType, leaves the current type
        // unchanged.
        CoverArtWork.Types oType = m_track?.PrevAvailableCoverType ?? CoverArtWork.Types.COVERARTTYPE_ERROR;
        if (oType != CoverArtWork.Types.COVERARTTYPE_ERROR)
        {
            m_track.CurrentCoverType = oType;
        }
    }

    //***************************************************************************
    private void NextCoverButton_Click(object sender, RoutedEventArgs e)
    {
        // Same rule as the previous button, using NextAvailableCoverType.
        CoverArtWork.Types oType = m_track?.NextAvailableCoverType ?? CoverArtWork.Types.COVERARTTYPE_ERROR;
        if (oType != CoverArtWork.Types.COVERARTTYPE_ERROR)
        {
            m_track.CurrentCoverType = oType;
        }
    }

}
}
