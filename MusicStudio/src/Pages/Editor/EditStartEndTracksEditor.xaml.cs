/*
 * Wraps a single-row track editor canvas with a scrollbar and manages its ordered list of cut
 * markers. A marker can be moved to the play position or selection, pulling neighbouring markers
 * along so the list stays ordered. Markers can also be reset to the full extent of the tracks. The
 * scrollbar and canvas keep each other in step through the range-changed event and the scroll
 * handler. The canvas's selection-range notification is re-raised under this control's own
 * property name. Selection and playback range access is passed straight through to the canvas.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using MusicStudio.Classes;
using Ash_Lang2.Interop;
using MusicStudio.Classes.Editor;
using MusicStudio.Controls;
using MusicStudio.Interop.Classes;
using System.ComponentModel;

namespace MusicStudio.Pages.Editor
{
	/// <summary>
	/// Interaktionslogik für TracksStartEndEditorControl.xaml
	/// </summary>
	public partial class EditStartEndTracksEditor : NotifyPropertyChangedUserControl
	{
		public static readonly string SelectionRangePropertyName = "SelectionRange";

		public EditStartEndTracksEditor()
		{
			InitializeComponent();
			EditorControl.OnlySingleRow = true;

			ScrollBar.Scroll += new System.Windows.Controls.Primitives.ScrollEventHandler( ScrollBar_Scroll );
			EditorControl.ScrollbarRangeChanged += new TrackEditorCanvas.ScrollbarRangeChangedEventHandler( EditorControl_ScrollbarRangeChanged );
			EditorControl.PropertyChanged += new PropertyChangedEventHandler( EditorControl_PropertyChanged );
		}

		/// <summary>
		/// Clears the track manager's clipboard when the control is finalized.
		/// </summary>
		~EditStartEndTracksEditor()
		{
			EditorControl.TrackManager.ClearClipboard();
			EditorControl = null;
		}

		/// <summary>
		/// Returns false without changing anything when there is no position, the index is out of
		/// range, or the marker is already within 0.00001 of the position. Otherwise it moves the
		/// marker and records a cut undo point.
		/// </summary>
		public bool MoveCutMarkerToCurrentPosition( int nCutIndex )
		{
			// A negative result means there is neither a play marker nor a selection to move to.
			double fPlayPos = EditorControl.getPlayMarkerPositionOrSelection();
			if( fPlayPos < 0 )
			{
				return false;
			}

			if( ( nCutIndex < 0 ) || ( nCutIndex >= EditorControl.CutMarkers.Count ) )
			{
				return false;
			}

			double fCurValue = EditorControl.CutMarkers[ nCutIndex ];

			if( Utils.IsDoubleEqual( fCurValue, fPlayPos, 0.00001 ) )
			{
				return false;
			}


			// now move this marker and pull the other markers along where needed
			for( int i = EditorControl.CutMarkers.Count - 1; i >= 0; i-- )
			{
				// Each marker is compared only with fPlayPos, so walking backwards gives the same
				// result as walking forwards. For example, markers 0, 30, 60 with index 1 moved to
				// 70 become 0, 70, 70, because the later marker at 60 is pulled up to 70.
				if( i == nCutIndex )
				{
					EditorControl.CutMarkers[ i ] = fPlayPos;
					continue;
				}

				if( i > nCutIndex )
				{
					// this one comes after our selected one, so everything before our new position must be pulled along
					if( EditorControl.CutMarkers[ i ] < fPlayPos )
					{
						EditorControl.CutMarkers[ i ] = fPlayPos;
					}
				}
				else
				{
					// this one comes before our selected one, so everything after our new position must be pulled back
					if( EditorControl.CutMarkers[ i ] > fPlayPos )
					{
						EditorControl.CutMarkers[ i ] = fPlayPos;
					}
				}
			}

			// An undo point is created only after all markers have settled, so one undo reverts
			// the whole move.
			TrackManager.CreateUndoPointCut();
			EditorControl.InvalidateVisual();

			return true;
		}

		void EditorControl_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// Re-raises the canvas's selection change under this control's property name, so
			// bindings to this control see it.
			if( e.PropertyName.Equals( TrackEditorCanvas.SelectionRangePropertyName ) )
			{
				OnPropertyChanged( SelectionRangePropertyName );
			}
		}

		public void ReInitStartEndCutMarkers()
		{
			// With no tracks the list stays empty; otherwise it holds exactly a start marker at 0
			// and an end marker at the longest duration.
			EditorControl.CutMarkers.Clear();
			if( TrackManager.HasTracks() )
			{
				EditorControl.CutMarkers.Add( 0.0 );
				EditorControl.CutMarkers.Add( EditorControl.GetMaxDuration() );
			}
		}

		private void EditorControl_ScrollbarRangeChanged( TrackEditorCanvas sender, Classes.Editor.Range viewableRange, double fMax )
		{
			ScrollBar.ViewportSize = viewableRange.To - viewableRange.From;
			// The maximum is reduced by the viewport so the thumb's far edge reaches the farther
			// of content end and view end. For example, From 10, To 30 and fMax 100 give viewport
			// 20, maximum 80 and value 10.
			ScrollBar.Maximum = Math.Max( fMax, viewableRange.To ) - ScrollBar.ViewportSize;
			ScrollBar.Value = viewableRange.From;
		}

		private void ScrollBar_Scroll( object sender, System.Windows.Controls.Primitives.ScrollEventArgs e )
		{
			// Feeds the user's scroll back into the canvas, which in turn raises
			// ScrollbarRangeChanged to resync the bar.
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

		public EditableRange PlaybackRange
		{
			set
			{
				EditorControl.PlaybackRange = value;
			}
			get
			{
				return EditorControl.PlaybackRange;
			}
		}

		public EditableRange GetSelectionRange()
		{
			return EditorControl.GetSelectionRange();
		}

		public void SetSelectionRange( EditableRange range )
		{
			EditorControl.SetSelectionRange( range );
		}
	}
}
