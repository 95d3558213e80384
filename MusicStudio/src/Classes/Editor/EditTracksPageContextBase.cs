/*
 * Holds the editor's cursor time and undo/redo availability flags as bindable properties; each
 * setter stores the value and then calls OnPropertyChanged with the property's name, even when the
 * value is unchanged.
 */
namespace MusicStudio.Classes.Editor
{
    public class EditTracksPageContextBase : BaseBindingItem
    {
        private double m_fCursorTimestamp;
        public double CursorTimestamp
        {
            get { return m_fCursorTimestamp; }
            set { m_fCursorTimestamp = value; OnPropertyChanged("CursorTimestamp"); }
        }

        private bool m_bUndoEnabled;
        public bool IsUndoEnabled
        {
            get { return m_bUndoEnabled; }
            set { m_bUndoEnabled = value;  OnPropertyChanged("IsUndoEnabled"); }
        }

        private  bool m_bRedoEnabled;
        public bool IsRedoEnabled
        {
            get { return m_bRedoEnabled; }
            set { m_bRedoEnabled = value;  OnPropertyChanged("IsRedoEnabled"); }
        }
    }
}
