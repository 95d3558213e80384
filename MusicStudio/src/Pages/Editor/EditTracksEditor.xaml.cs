/*
 * Wraps a track editor canvas with an optional scrollbar and exposes clipboard operations on the
 * selected tracks. Copy and cut act on the canvas's current selection range. Paste inserts at the
 * play marker. The scrollbar and canvas stay in step through the range-changed event and the
 * scroll handler. The canvas's selection-range notification is re-raised under this control's own
 * property name.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using MusicStudio.Classes.Editor;
using Ash_Lang2.Interop;
using MusicStudio.Controls;
using System.ComponentModel;

namespace MusicStudio.Pages.Editor
{
	/// <summary>
	/// Interaktionslogik für TracksEditorControl.xaml
	/// </summary>
	public partial class EditTracksEditor : NotifyPropertyChangedUserControl
	{
		public static readonly string SelectionRangePropertyName = "SelectionRange";

		/// <summary>
		/// Display options set by the constructors; the parameterless one turns both on.
		/// </summary>
		private bool m_bShowTimeline;
		private bool m_bShowScrollbar;

		public EditTracksEditor()
		{
			InitializeComponent();

			m_bShowTimeline = true;
			m_bShowScrollbar = true;

			ScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler( ScrollBar_Scroll );
			EditorControl.ScrollbarRangeChanged += new TrackEditorCanvas.ScrollbarRangeChangedEventHandler( EditorControl_ScrollbarRangeChanged );
			EditorControl.PropertyChanged += new PropertyChangedEventHandler( EditorControl_PropertyChanged );
		}

		public EditTracksEditor( bool showTimeline, bool showScrollbar )
		{
			InitializeComponent();

			m_bShowTimeline = showTimeline;
			m_bShowScrollbar = showScrollbar;

			// Hiding the scrollbar only collapses it; its handlers are still attached below as in
			// the default constructor.
			if( m_bShowScrollbar == false )
			{
				ScrollBar.Visibility = Visibility.Collapsed;
			}

			ScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler( ScrollBar_Scroll );
			EditorControl.ScrollbarRangeChanged += new TrackEditorCanvas.ScrollbarRangeChangedEventHandler( EditorControl_ScrollbarRangeChanged );
			EditorControl.PropertyChanged += new PropertyChangedEventHandler( EditorControl_PropertyChanged );
		}

		/// <summary>
		/// Clears the track manager's clipboard when the control is finalized.
		/// </summary>
		~EditTracksEditor()
		{
			EditorControl.TrackManager.ClearClipboard();
			EditorControl = null;
		}

		//! clipboard specific
		public bool CanPaste
		{
			get
			{
				// Paste is possible whenever the manager's clipboard holds anything, regardless of
				// the current selection.
				return !EditorControl.TrackManager.IsClipboardEmpty;
			}
		}

		public void Copy()
		{
			// Copies the selected tracks limited to the canvas's current selection range.
			EditorControl.TrackManager.HandleCopyTracksToClipboard( EditorControl.SelectedTracks, EditorControl.GetSelectionRange() );
		}

		public bool Paste()
		{
			// Pastes into the selected tracks at the play marker and passes on the manager's
			// success result.
			return EditorControl.TrackManager.HandlePasteTracksFromClipboard( EditorControl.SelectedTracks, EditorControl.PlayerMarker );
		}

		public void Cut()
		{
			// Like Copy, but the manager also removes the copied range from the selected tracks.
			EditorControl.TrackManager.HandleCutTracksToClipboard( EditorControl.SelectedTracks, EditorControl.GetSelectionRange() );
		}


		void EditorControl_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Forwards the canvas's selection change under this control's property name so
			// bindings on this control refresh.
			if( e.PropertyName.Equals( TrackEditorCanvas.SelectionRangePropertyName ) )
			{
				OnPropertyChanged( SelectionRangePropertyName );
			}
		}


		private void EditorControl_ScrollbarRangeChanged( TrackEditorCanvas sender, Classes.Editor.Range viewableRange, double fMax )
		{
			ScrollBar.ViewportSize = viewableRange.To - viewableRange.From;
			// Subtracting the viewport makes the thumb's far edge land on the farther of content
			// end and view end. For example, From 0, To 50 and fMax 200 give maximum 150.
			ScrollBar.Maximum = Math.Max( fMax, viewableRange.To ) - ScrollBar.ViewportSize;
			ScrollBar.Value = viewableRange.From;
		}

		private void ScrollBar_Scroll( object sender, System.Windows.Controls.Primitives.ScrollEventArgs e )
		{
			// Pushes the scroll position into the canvas, which redraws from that offset.
			EditorControl.ScrollbarOffset = e.NewValue;
		}

		public TrackEditorManager TrackManager
		{
			get
			{
				return EditorControl.TrackManager;
			}
		}

		internal TrackEditorCanvas Control
		{
			get
			{
				return EditorControl;
			}
		}
	}
}
