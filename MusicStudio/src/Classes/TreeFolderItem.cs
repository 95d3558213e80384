/*
 * A bindable tree node made of a display text and a child list of the same type. The Text,
 * IsExpanded and IsSelected setters raise OnPropertyChanged, which a bound tree view can observe.
 */
using System.Collections.Generic;

namespace MusicStudio.Classes
{
    public class TreeFolderItem : BaseBindingItem
    {
        public TreeFolderItem(string sText)
        {
            init(sText,null);
        }

        /// <summary>
        /// A null or empty child name creates a node with no child.
        /// </summary>
        public TreeFolderItem(string sText, string sChildName)
        {
            if ((null != sChildName) && (sChildName.Length > 0))
            {
                init(sText, new TreeFolderItem(sChildName));
            }
            else init(sText, null);
        }

        public TreeFolderItem(string sText, TreeFolderItem child)
        {
            init(sText, child);
        }

        /// <summary>
        /// Shared by all constructors, so the child list is never null and holds at most the one
        /// given child.
        /// </summary>
        private void init(string sText, TreeFolderItem child)
        {
            m_sText = sText;
            m_children = new List<TreeFolderItem>();
            if (null != child)
                m_children.Add(child);
        }

        private string m_sText;

        public string Text
        {
            get { return m_sText; }
            set
            {
                m_sText = value;
                // Raises the notification even when the value is unchanged, unlike the two flags
                // below.
                OnPropertyChanged("Text");
            }
        }

        private List<TreeFolderItem> m_children;

        /// <summary>
        /// Returns the live list, so adding or removing folders raises no change notification.
        /// </summary>
        public List<TreeFolderItem> Folders
        {
            get { return m_children; }
        }

        /// <summary>
        /// New nodes start expanded.
        /// </summary>
        private bool _isExpanded = true;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if(value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if( value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Returns Text, which is null if the node was created with null text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
