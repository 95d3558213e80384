using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace MusicStudio.Controls
{
	/// <summary>
	/// Player seeker
	/// </summary>
	public class PlayerSeeker : Slider
	{
		#region private members
		/// <summary>
		/// <c>true</c> if the user dragging the thumb;
		/// otherwise <c>false</c> (dragging from code)
		/// </summary>
		bool m_bIsDragging;

		/// <summary>
		/// <c>true</c> if Slider.Value is a result of an update of the PlayerSeeker.SeekerPosition property. This ensures, that only
		/// updates that was invoked from outside of the class update the SeekerPositionProperty and thereby raise the SeekerPositionChangedEvent
		/// More important: It avoids manipulations of the SeekerPosition property by the user. The SeekerPosition can only be changed from the code.
		/// </summary>
		bool m_bSeekerPositionIsChanging;

		/// <summary>
		/// Preview PopUp
		/// </summary>
		ContentAdorner m_timePreviewAdorner;

		/// <summary>
		/// When preview pops up, it moves the thumb by the MouseMoveEvent() to the mouse pointer position.
		/// This can cause the slider to snap to full seconds or the slider item is outside of the player when the
		/// 'IsMoveToPointEnabled' property is false. So we need to calculate the offset the the slider item has to
		/// move point to point. Here m_fDragOffsetValue is the offset to be subtracted from value
		/// when updating the preview.
		/// </summary>
		double m_fDragOffsetValue;

		/// <summary>
		/// found by FindName()
		/// </summary>
		Track m_track;
		#endregion

		#region construction
		/// <summary>
		/// Constructs the control
		/// </summary>
		public PlayerSeeker() : base()
		{
			// Clicking anywhere on the track jumps the thumb there, so a click starts a drag at
			// once instead of paging by LargeChange.
			IsMoveToPointEnabled = true;
			
			// A style set in XAML or by an implicit style wins; the application resource is only a
			// fallback and must exist once Application.Current is set.
			if (Style == null)
				Style = (Style)Application.Current.Resources["MusicStudio.SliderStyle"];
		}
		#endregion

		#region fields
		/// <summary>
		/// -1.0 marks "no drag in progress"; it is reset after each completed drag so a stale start
		/// value is never reported twice.
		/// </summary>
		double m_fDragStartedValue = -1.0;
		#endregion

		#region methods
		/// <summary>
		/// Called when the dragging started
		/// </summary>
		/// <param name="e"></param>
		protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			// The flag may already be set by OnValueChanged when a track click turned into a drag;
			// the start value recorded there is kept.
			if (!m_bIsDragging) {
				m_bIsDragging = true;
				m_fDragStartedValue = Value;
			}
			base.OnThumbDragStarted(e);
		}

		/// <summary>
		/// Called when the dragging completed
		/// </summary>
		/// <param name="e"></param>
		protected override void OnThumbDragCompleted(System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// Read Value before SeekerPosition is written, since the write calls back into
			// UpdateSliderValueIfNotDragging.
			double fNewPosition = Value;

			//Set the SeekerPosition (not the Value) property as this will be two way bound to the PlayerControlContext
			SeekerPosition = fNewPosition;

			// Copy and reset before raising the event, so a handler that starts a new drag sees a
			// fresh start value.
			double fDragStartedValue = m_fDragStartedValue;
			m_fDragStartedValue = -1.0;

			// One event covers the whole drag, from the value before it to the drop value, e.g.
			// 12.0 -> 47.5, not every intermediate step.
			RaiseSeekerPositionChangedEvent(fDragStartedValue, fNewPosition);

			// Cleared last so the SeekerPosition write above does not overwrite Value while the
			// drag is still being finished.
			m_bIsDragging = false;
			base.OnThumbDragCompleted(e);
		}

		/// <summary>
		/// Called when the maximum becomes changed
		/// </summary>
		/// <param name="oldMaximum"></param>
		/// <param name="newMaximum"></param>
		protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
		{
			base.OnMaximumChanged(oldMaximum, newMaximum);
			
			// Check if the new maximum is bigger then the null (this will be the case if no song is
			// loaded since maximum is the song duration)
			if (newMaximum <= 0.0) {
				// Deferred because the context is changed from inside a Maximum callback; the
				// context is captured now, not when the call runs.
				Dispatcher.BeginInvoke((Action<Classes.PlayerControlContext>)((context) => {
					if (context != null) {
						// Suppresses SeekerPosition updates and events for the reset to 0 and the
						// dummy duration.
						m_bSeekerPositionIsChanging = true;
						context.CurrentTime = 0.0;
						// A tiny positive duration keeps Maximum above zero, so the seeker avoids
						// a zero-length range while no song is loaded.
						context.Duration = 0.001;
						// The seeker stays disabled for input until a real duration arrives.
						IsHitTestVisible = false;
						Focusable = false;
						m_bSeekerPositionIsChanging = false;
					}
				}),
				DataContext as Classes.PlayerControlContext);
			} else if (!m_bSeekerPositionIsChanging) {
				// Skipped while the internal reset above runs, because its dummy 0.001 must not
				// re-enable the seeker.
				Dispatcher.BeginInvoke((Action)(() => {
					IsHitTestVisible = true;
					Focusable = true;
				}));
			}
		}

		/// <summary>
		/// Called when the value changed (by dragging or seeking)
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected override void OnValueChanged(double oldValue, double newValue)
		{
			base.OnValueChanged(oldValue, newValue);

			if (!m_bIsDragging)
			{
				// A value change with the button down inside the control is the track click from
				// IsMoveToPointEnabled, and is treated as a drag start.
				bool bLeftButtonPressed = Mouse.LeftButton == MouseButtonState.Pressed;
				bool bDraggingStart = true;
				if (bLeftButtonPressed)
				{
					// Check if slider is pressed at the ActualWidth or ActualHeight limit
					Point pressedAt = Mouse.GetPosition(this);
					// A press outside the bounds (X or Y at or below 0, or past the size) means
					// the change did not come from a click on this slider.
					bDraggingStart = pressedAt.X <= 0 ||
						pressedAt.Y <= 0 ||
						pressedAt.X > ActualWidth ||
						pressedAt.Y > ActualHeight;
				}

				if (bLeftButtonPressed && !bDraggingStart) {
					// Start dragging
					m_bIsDragging = true;
					// oldValue is the position before the click jumped the thumb, so the
					// completed-drag event reports the real start.
					m_fDragStartedValue = oldValue;
				}
				else
				{
					// Internal updates from SeekerPosition must not be written back, or the
					// binding and the event would loop.
					if (!m_bSeekerPositionIsChanging)
					{
						// The Value was not changed during dragging, but from the logic (e.g. update from the player)
						// hence we update the SeekerPosition and raise the SeekerPositionChanged event.
						SetValue(SeekerPositionProperty, newValue);

						// Raised for every programmatic change, e.g. playback progress, not only
						// for user seeks.
						RaiseSeekerPositionChangedEvent(oldValue, newValue);
					}
				}
			}
		}

		/// <summary>
		/// Updates the slider value with the new value, if its not dragging
		/// </summary>
		/// <param name="fNewValue"></param>
		protected void UpdateSliderValueIfNotDragging(double fNewValue)
		{
			// While the user drags, incoming player positions are dropped so the thumb does not
			// jump under the mouse.
			if (!m_bIsDragging) {
				// The flag must be set before Value changes, because OnValueChanged runs
				// synchronously inside the setter.
				bool bWasChanging = m_bSeekerPositionIsChanging;
				m_bSeekerPositionIsChanging = true;
				Value = fNewValue;
				m_bSeekerPositionIsChanging = bWasChanging;
			}
		}

		/// <summary>
		/// Updates the content template of the preview adorner
		/// </summary>
		protected void UpdateTimePreviewContentTemplate()
		{
			// Return if there's no adorner
			if (m_timePreviewAdorner == null)
				return;
			// Otherwise update the adorner
			m_timePreviewAdorner.setContentTemplate(TimePreviewContentTemplate);
		}

		/// <summary>
		/// Called when the tempate has been applied. Finds out the Thumb and the Track.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Unregister the old Thumb.MouseEnter event.
			if (m_track != null && m_track.Thumb != null)
			{
				// Templates can be reapplied; unhooking the old thumb avoids duplicate handlers
				// and keeps the old thumb from being held.
				m_track.Thumb.MouseEnter -= Thumb_MouseEnter;
			}

			// Retrieve the Track
			m_track = Template.FindName("PART_Track", this) as Track;

			// And register the Thumb.MouseEnter event.
			if (m_track != null && m_track.Thumb != null)
			{
				m_track.Thumb.MouseEnter += Thumb_MouseEnter;
			}
		}

		/// <summary>
		/// Simulate a MouseLeftButtonDown/LeftButtonDown event if the Thumb.MouseEnter event is fired and the
		/// mouse left button is still pressed. This is required because dragging will not start in this case.
		/// </summary>
		private void Thumb_MouseEnter(object sender, MouseEventArgs e)
		{
			// Entering the thumb with the button already held would not begin a thumb drag; a
			// synthetic press starts it.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				MouseButtonEventArgs args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
				args.RoutedEvent = Control.MouseLeftButtonDownEvent;
				(sender as Thumb).RaiseEvent(args);
			}
		}

		/// <summary>
		/// Called when the mouse move over the slider
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);

			// The adorner is created lazily, since the adorner layer exists only once the control
			// is in a visual tree that has one.
			if (m_timePreviewAdorner == null)
			{
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				if (adornerLayer != null)
				{
					m_timePreviewAdorner = new ContentAdorner(this, TimePreviewContentTemplate);
					adornerLayer.Add(m_timePreviewAdorner);
				}
				else
				{
					m_timePreviewAdorner = null;
					return;
				}
			}

			// If there is no Track, calculate only with margins
			Point point = new Point(0, 0);
			double minimum = 0.0;
			double maximum = ActualWidth;
			double value = Value;
			if (m_track == null)
			{
				m_timePreviewAdorner.Visibility = System.Windows.Visibility.Hidden;
			}
			else
			{
				m_timePreviewAdorner.Visibility = System.Windows.Visibility.Visible;

				// The thumb centre cannot move closer than half a thumb to either end; e.g. a 10
				// px thumb on a 200 px track allows 5..195.
				double dThumbWidth = m_track.Thumb.ActualWidth;
				minimum = dThumbWidth / 2.0;
				maximum = (m_track.ActualWidth) - minimum;

				// Check if IsDragging. Otherwise determine mouse pointer position now.
				if (!m_bIsDragging)
				{
					// While not dragging the preview follows the mouse; during a drag it shows
					// Value, which already follows the thumb.
					point = e.MouseDevice.GetPosition(m_track);
					value = m_track.ValueFromPoint(point) - m_fDragOffsetValue;
				}
			}

			// ValueFromPoint can go past the range when the mouse is over the margins, so the time
			// shown is clamped to Minimum..Maximum.
			m_timePreviewAdorner.Content = Math.Max(Minimum, Math.Min(Maximum, value));

			point = e.GetPosition(this);
			// Horizontal placement is clamped to where a thumb centre can be; without a track the
			// limits are 0..ActualWidth.
			if (point.X < minimum) {
				point.X = minimum;
			}
			else if (point.X > maximum) {
				point.X = maximum;
			}

			// Truncate point.Y, otherwise the adorner goes down.
			point.Y = 0;
			m_timePreviewAdorner.PlacementOffset = point;

		}

		/// <summary>
		/// Called when the mouse leaves
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			// Remove the time preview popup
			if (m_timePreviewAdorner != null)
			{
				// When no adorner layer is found, the reference is kept, so a later leave can
				// still remove it.
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				if (adornerLayer != null)
				{
					adornerLayer.Remove(m_timePreviewAdorner);
					m_timePreviewAdorner = null;
				}
			}
		}
		#endregion

		#region events
		/// <summary>
		/// The seeker position value has changed
		/// </summary>
		public static readonly RoutedEvent SeekerPositionChangedEvent = EventManager.RegisterRoutedEvent(
			"SeekerPositionChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(PlayerSeeker));

		/// <summary>
		/// Add/Remove SeekerPositionChanged handler
		/// </summary>
		public event RoutedPropertyChangedEventHandler<double> SeekerPositionChanged {
			add { AddHandler(SeekerPositionChangedEvent, value); }
			remove { RemoveHandler(SeekerPositionChangedEvent, value); }
		}

		/// <summary>
		/// Raised when the value of the seeker slider changed.
		/// </summary>
		/// <param name="oldValue">Old value</param>
		/// <param name="newValue">New value</param>
		protected void RaiseSeekerPositionChangedEvent(double oldValue, double newValue) {
			RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValue, newValue, SeekerPositionChangedEvent));
		}

		/// <summary>
		/// Called when the seeker position changed
		/// </summary>
		public static void OnSeekerPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Update the Slider Value. Slider.Value is used for the dragging of the slider thumb.
			// This update shoul not take place, if the user is dragging the thumb.
			((PlayerSeeker)d).UpdateSliderValueIfNotDragging((double)e.NewValue);
		}
		#endregion

		#region properties

		/// <summary>
		/// Register the SeekerPosition as a dependency property. SeekerPosition is the target for the TwoWay Binding
		/// from the Control to the PlayerControlContext.
		/// </summary>
		public static readonly DependencyProperty SeekerPositionProperty = DependencyProperty.Register("SeekerPosition",
			typeof(double), typeof(PlayerSeeker),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSeekerPositionChanged));


		/// <summary>
		/// Gets or sets the position of the seeker. A click on the seeker, gives the SeekerPosition new property value.
		/// </summary>
		public double SeekerPosition
		{
			get { return (double)this.GetValue(SeekerPositionProperty); }
			set { this.SetValue(SeekerPositionProperty, value); }
		}

		/// <summary>
		/// Registers the data template for the time preview as dependency property.
		/// </summary>
		public static readonly DependencyProperty TimePreviewContentTemplateProperty = DependencyProperty.Register("TimePreviewContentTemplate",
			typeof(DataTemplate), typeof(PlayerSeeker),
			new PropertyMetadata(DefaultTimePreviewContentTemplate, OnTimePreviewContentTemplateChanged));

		/// <summary>
		/// Called when the preview popup data template changed
		/// </summary>
		public static void OnTimePreviewContentTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			PlayerSeeker ctrl = (PlayerSeeker)d;
			// Deferred so the template is set after the property change has finished; the adorner
			// may not exist yet, which is then a no-op.
			ctrl.Dispatcher.BeginInvoke((Action<PlayerSeeker>)((_ctrl) => {
				ctrl.UpdateTimePreviewContentTemplate();
			}), ctrl);
		}

		/// <summary>
		/// Gets or sets the DataTemplate for the time preview adorner popup.
		/// </summary>
		[System.ComponentModel.Description("Gets or sets the DataTemplate for the time preview adorner popup.")]
		[System.ComponentModel.Category("Appearance")]
		public DataTemplate TimePreviewContentTemplate
		{
			get { return (DataTemplate)GetValue(TimePreviewContentTemplateProperty); }
			set { SetValue(TimePreviewContentTemplateProperty, value); }
		}

		/// <summary>
		/// Generates a default data template to preview the time
		/// </summary>
		public static DataTemplate DefaultTimePreviewContentTemplate
		{
			get
			{
				// A new template is built on each read; it shows the bound preview value, i.e. the
				// clamped time, as text.
				DataTemplate template = new DataTemplate();

				FrameworkElementFactory stackpanel = new FrameworkElementFactory(typeof(StackPanel));
				stackpanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

				FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
				text.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
				text.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));
				text.SetBinding(TextBlock.TextProperty, new Binding());

				stackpanel.AppendChild(text);

				template.VisualTree = stackpanel;
				return template;
			}
		}
		#endregion
	}
}
