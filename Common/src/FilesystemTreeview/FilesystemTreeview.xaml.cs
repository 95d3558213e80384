/*
 * A WPF user control wrapping a TreeView whose items are TreeViewItemEx data objects, each with a
 * Peru.Uri. It maps between data items and their generated TreeViewItem containers in both
 * directions by walking each level's ItemContainerGenerator recursively. Searching by uri expands
 * branches as it descends, so that containers exist to be found, and collapses again any branch
 * that did not hold the target. Expand, click and selection-change events from the TreeView are
 * turned into lazy child loading or into the control's own RoutedEventHandler events, whose source
 * is the matching data item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Peru;
using Common.Logging;

namespace Common.FilesystemTreeview
{
	public partial class FilesystemTreeview : UserControl {

		#region User interface events

		//! occurs, when the user has clicked and released the mouse button inside a TreeViewItem
		public event RoutedEventHandler OnTreeViewItemClicked;
		//! occurs, when the user has double clicked (click + release twice) inside a TreeViewItem
		public event RoutedEventHandler OnTreeViewItemDoubleClicked;
		//! occurs, when the selected item in the TreeView has changed
		public event RoutedEventHandler OnTreeViewSelectedItemChanged;
		#endregion

		#region dependency properties

		/// <summary>
		/// Each of the three style properties is registered with two-way binding by default and a
		/// static change callback, and is read and written through its CLR wrapper.
		/// </summary>
		public static readonly DependencyProperty DataTemplateGridStyleProperty =
			DependencyProperty.Register("DataTemplateGridStyle", typeof(Style), typeof(FilesystemTreeview),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, FilesystemTreeview.OnDataTemplateGridStyleChanged));

		public static void OnDataTemplateGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FilesystemTreeview control = d as FilesystemTreeview;
			control.DataTemplateGridStyle = (Style)e.NewValue;
		}

		[Description("Gets or sets the style for the main grid element of the data template."), Category("Layout")]
		public Style DataTemplateGridStyle {
			get { 
				return (Style)GetValue(DataTemplateGridStyleProperty);
			}
			set {
				SetValue(DataTemplateGridStyleProperty, value); 
			}
		}


		public static readonly DependencyProperty LoadingTemplateGridStyleProperty =
			DependencyProperty.Register("LoadingTemplateGridStyle", typeof(Style), typeof(FilesystemTreeview),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, FilesystemTreeview.OnLoadingTemplateGridStyleChanged));

		public static void OnLoadingTemplateGridStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FilesystemTreeview control = d as FilesystemTreeview;
			control.LoadingTemplateGridStyle = (Style)e.NewValue;
		}

		[Description("Gets or sets the style for the main grid element of the loading template (Example style: see XAML file 'DefaultStyle.LoadingTemplateGrid')."), Category("Layout")]
		public Style LoadingTemplateGridStyle {
			get {
				return (Style)GetValue(LoadingTemplateGridStyleProperty);
			}
			set {
				SetValue(LoadingTemplateGridStyleProperty, value);
			}
		}

		public static readonly DependencyProperty TreeViewStyleProperty =
			DependencyProperty.Register("TreeViewStyle", typeof(Style), typeof(FilesystemTreeview),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, FilesystemTreeview.OnTreeViewStyleChanged));

		public static void OnTreeViewStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			FilesystemTreeview control = d as FilesystemTreeview;
			control.TreeViewStyle = (Style)e.NewValue;
		}

		[Description("Gets or sets the style for the TreeView control (Example style: see XAML file 'DefaultStyle.TreeViewStyle)."), Category("Layout")]
		public Style TreeViewStyle {
			get {
				return (Style)GetValue(TreeViewStyleProperty);
			}
			set {
				SetValue(TreeViewStyleProperty, value);
			}
		}

		#endregion

		private Peru.Uri m_networkPlacesUri;

		/// <summary>
		/// The network places uri is looked up only at run time; in the designer it stays null, and
		/// FindItemWithUri then skips no item.
		/// </summary>
		public FilesystemTreeview()
		{
			InitializeComponent();

			if (DesignerProperties.GetIsInDesignMode(this) == false) {
				m_networkPlacesUri = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.NETWORK);
			}
		}

		/*!
		 * Finds the node with given uri.
		 */
		public TreeViewItemEx FindItemWithUri(ItemContainerGenerator itemContainerGenerator, ICollection items, Peru.Uri uri, bool bSearchInSubElems, out TreeViewItem treeViewItem)
		{
			// A null uri yields no match and a null container.
			if (uri == null) {
				treeViewItem = null;
				return null;
			}

			// A uri without a scheme is treated as a "file" uri, both here and for each item
			// below.
			string uri_scheme = uri.Scheme;
			if (null == uri_scheme)
				uri_scheme = "file";

			foreach (TreeViewItemEx item in items) {
				// Items whose container has not been generated yet (for example inside a
				// collapsed, never-opened branch) are skipped entirely.
				var child = itemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (child != null) {
                    if (item.uri == null) {
                        continue;
                    }

					if (item.uri.Equals(uri)) {
						treeViewItem = child;
						return item;
					}

					// do not search in sub-elements, if the item is unequal to the uri
					string item_uri_scheme = item.uri.Scheme;
					if (null == item_uri_scheme)
						item_uri_scheme = "file";

				    // Descent happens only when the schemes match or when a "shellid" item is
				    // searched for a "file" uri.
				    if (uri_scheme == item_uri_scheme || (item_uri_scheme == "shellid" && uri_scheme == "file")) {
				        // skip looking into network places
				        if (m_networkPlacesUri != null && item.uri.Equals(m_networkPlacesUri)) {
				            continue;
				        }

                        // only scan file paths in sub-elements, if they're the parent path of the required uri
				        if (!utils.uriHasScheme(item.uri, "file") || Peru.Pathes.IsChildOf(uri, item.uri)) {
				            if (bSearchInSubElems) {
				                // The children must exist and the ItemsSource binding be refreshed
				                // before expanding, and UpdateLayout forces container generation;
				                // without these, ContainerFromItem in the recursive call returns
				                // null for every child.
				                item.EnsureChildrenInitialized();

				                child.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
				                bool wasExpanded = child.IsExpanded;
				                child.IsExpanded = true;

				                TreeView.UpdateLayout();

				                TreeViewItem out_tvi;
				                TreeViewItemEx found_item = FindItemWithUri(child.ItemContainerGenerator, child.Items, uri, true, out out_tvi);
				                if (found_item != null) {
				                    // If the recursive call found the item but returned no
				                    // container, this level's generator is asked for it.
				                    if (out_tvi == null) {
				                        out_tvi = child.ItemContainerGenerator.ContainerFromItem(found_item) as TreeViewItem;
				                    }

				                    treeViewItem = out_tvi;
				                    return found_item;
				                }

				                // Branches that did not contain the target return to their previous
				                // expanded state.
				                child.IsExpanded = wasExpanded;

				                // Restoring the state needs another layout pass so that the next
				                // sibling is searched against an up-to-date tree.
				                TreeView.UpdateLayout();
				            }
				        }
				    }
				}
			}

			treeViewItem = null;
			return null;
		}

		/// <summary>
		/// Maps a container back to its data item: depth-first over generated containers, comparing
		/// by reference. It returns null if the container is not reachable through generated
		/// containers.
		/// </summary>
		public TreeViewItemEx FindItem(ItemContainerGenerator itemContainerGenerator, ICollection items, TreeViewItem searchItem)
		{
			foreach (TreeViewItemEx item in items) {
				var child = itemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (child != null) {
					if (child == searchItem)
						return item;

					TreeViewItemEx searchItemResult = FindItem(child.ItemContainerGenerator, child.Items, searchItem);
					if (null != searchItemResult) {
						return searchItemResult;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Searches from the TreeView's root level, descending into sub-elements.
		/// </summary>
		public TreeViewItemEx FindItemWithUri(Peru.Uri uri, out TreeViewItem treeViewItem)
		{
			return ( FindItemWithUri(TreeView.ItemContainerGenerator, TreeView.Items, uri, true, out treeViewItem) );
		}

		public TreeViewItem FindItem(TreeViewItemEx item)
		{
			return ( FindItem(TreeView.ItemContainerGenerator, TreeView.Items, item) );
		}

		/// <summary>
		/// Maps a data item to its container. Asking the current level's generator first finds an
		/// item at this level without walking its siblings' subtrees; otherwise each generated
		/// child is searched recursively.
		/// </summary>
		TreeViewItem FindItem(ItemContainerGenerator itemContainerGenerator, ICollection items, TreeViewItemEx dataItem)
		{
			// bug fix for drag and drop on treeview items
			// we first search in the upper level directly for the item
			// (may be buggy, if the item index is hold somewhere in the library above,
			//  fortunately this is not the case here)
			var upper_item_container = itemContainerGenerator.ContainerFromItem(dataItem) as TreeViewItem;
			if (upper_item_container != null) {
				return upper_item_container;
			}

			foreach (TreeViewItemEx item in items) {
				TreeViewItem child = itemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (child != null) {
					TreeViewItem child_result = FindItem(child.ItemContainerGenerator, child.Items, dataItem);
					if (null != child_result) {
						return child_result;
					}
				}
			}

			return null;
		}	

		/// <summary>
		/// Uses the root generator only, so it expands only top-level items; deeper items are left
		/// unchanged.
		/// </summary>
		public void ExpandItem(TreeViewItemEx item)
		{
			TreeViewItem container = TreeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			if (null != container) {
				container.IsExpanded = true;
			}
		}

		/// <summary>
		/// Expanded bubbles up from any nested item, so OriginalSource is the item actually
		/// expanded; its data item then loads its children on demand.
		/// </summary>
		private void TreeView_Expanded(object sender, RoutedEventArgs e)
		{
			TreeViewItem expandedItem = e.OriginalSource as TreeViewItem;
			if (null != expandedItem) {
				TreeViewItemEx expandedItemData = FindItem(TreeView.ItemContainerGenerator, TreeView.Items, expandedItem);
				if (null != expandedItemData) {
					expandedItemData.EnsureChildrenLoaded();
				}
			}
		}

		private void TreeView_OnTreeViewItemClicked(object sender, MouseButtonEventArgs e)
		{
		    if (OnTreeViewItemClicked == null) {
		        return;
		    }
			
		    // The handler is attached to a Grid whose Tag carries the item's uri.
		    Grid grid = sender as Grid;
            if (grid == null) {
		        return;
            }

			Peru.Uri target = grid.Tag as Peru.Uri;
		    if (target == null) {
		        return;
            }

            TreeViewItem treeViewItem;
            TreeViewItemEx item = FindItemWithUri(TreeView.ItemContainerGenerator, TreeView.Items, target, true, out treeViewItem);
            // The event is raised only when the clicked item is found and its container is
            // selected.
            if (item == null || treeViewItem == null || !treeViewItem.IsSelected) {
                return;
            }

            #region user interface event

            if (OnTreeViewItemClicked == null) {
		        return;
		    }

		    RoutedEventArgs args = new RoutedEventArgs(Mouse.MouseUpEvent, item);
		    // A double click goes to the double-click event only if it has subscribers; otherwise
		    // it falls back to the single-click event.
		    if (e.ClickCount > 1 && OnTreeViewItemDoubleClicked != null) {
		        OnTreeViewItemDoubleClicked(this, args);
		    } else {
		        OnTreeViewItemClicked(this, args);
		    }

		    #endregion
		}

		private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
            if (OnTreeViewSelectedItemChanged == null) {
                return;
            }

            // NewValue is normally the data item itself; if it is not, the original source
            // container is mapped back to its data item.
            TreeViewItemEx item = e.NewValue as TreeViewItemEx;
		    if (item == null) {
                TreeViewItem treeViewItem = e.OriginalSource as TreeViewItem;
                if (treeViewItem != null) {
		            item = FindItem(TreeView.ItemContainerGenerator, TreeView.Items, treeViewItem);
		        }
            }

		    if (item == null || OnTreeViewSelectedItemChanged == null) {
		        return;
		    }

            #region user interface event

            OnTreeViewSelectedItemChanged(this, new RoutedEventArgs(Mouse.MouseUpEvent, item));

		    #endregion
        }
	}
}
