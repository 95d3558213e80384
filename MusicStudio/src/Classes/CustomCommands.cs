/*
 * Declares the application's routed UI commands as shared static instances. A control raises one
 * by binding its Command to one of these fields. WPF then routes the command up the element tree
 * from its source until a CommandBinding for the same instance handles it, passing any
 * CommandParameter along unchanged. Each command uses one identical string as both its display
 * text and its name, with CustomCommands as the owner type, so any UI that shows a command's text
 * shows that identifier.
 */
using System.Windows.Input;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Static readonly fields are created once, when the class is first used. Handlers must refer
    /// to these exact instances, because a CommandBinding matches its command by reference, not by
    /// name.
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// Drive button from ContentPage "DriveSelectionPage" clicked.
        /// It ejects the drive with index from CommandParameter.
        /// The CommandParameter must be an "int" and the index offset (0-base!)
        /// from ObservableCollection of type AdavDrive.
        /// </summary>
        public static readonly RoutedUICommand DriveSelectionPage_OpenTrayClicked = new RoutedUICommand(
                                                                                            "DriveSelectionPage_OpenTrayClicked",
                                                                                            "DriveSelectionPage_OpenTrayClicked",
                                                                                            typeof(CustomCommands));

        /// <summary>
        /// Play track clicked from ContentPage "RecordPage"
        /// </summary>
        public static readonly RoutedUICommand RecordPage_PlayTrackClicked = new RoutedUICommand(
                                                                                            "RecordPage_PlayTrackClicked",
                                                                                            "RecordPage_PlayTrackClicked",
                                                                                            typeof(CustomCommands));
        /// <summary>
        /// Track rename event from TracklistItem clicked.
        /// CommandParameter must set.
        /// </summary>
        public static readonly RoutedUICommand TracklistItem_Rename_Clicked = new RoutedUICommand(
                                                                                            "TracklistItem_Rename_Clicked",
                                                                                            "TracklistItem_Rename_Clicked",
                                                                                            typeof(CustomCommands));
        
        /// <summary>
        /// The first constructor argument is the display text and the second is the name; both are
        /// the same string here, as with the other commands.
        /// </summary>
        public static readonly RoutedUICommand SelectAudioInputDeviceControl_DoRecordClicked = new RoutedUICommand("SelectAudioInputDeviceControl_DoRecordClicked",
                                                                                                                  "SelectAudioInputDeviceControl_DoRecordClicked",
                                                                                                                  typeof(CustomCommands));
        
        public static readonly RoutedUICommand SelectAudioInputDeviceControl_ShowHideClicked = new RoutedUICommand("SelectAudioInputDeviceControl_ShowHideClicked",
                                                                                                                   "SelectAudioInputDeviceControl_ShowHideClicked",
                                                                                                                   typeof(CustomCommands));
        /// <summary>
        /// The arguments are aligned differently from the others but keep the same order: text,
        /// name, owner type.
        /// </summary>
        public static readonly RoutedUICommand TracklistItem_ContextMenuItem_Clicked = new RoutedUICommand(   "TracklistItem_ContextMenuItem_Clicked",
                                                                                                            "TracklistItem_ContextMenuItem_Clicked",
                                                                                                            typeof(CustomCommands));
    }
}
