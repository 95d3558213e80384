/*
 * Lays out a row of text labels under a slider, one per entry in a bound speed list, and keeps the
 * slider's range matched to that list. Replacing the list, editing its contents, changing the
 * label template or resizing the control each queue a full rebuild through the dispatcher. A
 * change of the selected index only adjusts label opacity. The rebuild puts the first and last
 * labels at the edges and centers the inner ones on evenly spaced positions. It blanks any inner
 * label that would overlap its neighbour or the right limit. CreateTick builds each label and
 * measures it up front, so its width is known during placement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using MusicStudio.Classes;

namespace MusicStudio.Controls
{
    public partial class DriveSpeedSlider : UserControl
    {
        public DriveSpeedSlider()
        {
            InitializeComponent();
            slider.Maximum = 0;
            // With Speeds still null at this point, the rebuild sets the range to zero and leaves
            // the label canvas empty.
            UpdateTickLabels();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Queues the rebuild on the dispatcher rather than running it inside the size
            // notification; placement depends on this.ActualWidth, so every resize must redo it.
            Dispatcher.BeginInvoke(new Action(() => UpdateTickLabels()));
        }

        [Description("Gets or sets the DataTemplate for a tick label.")]
        [Category("Appearance")]
        public System.Windows.DataTemplate TickLabelTemplate
        {
            get => (System.Windows.DataTemplate)GetValue(TickLabelTemplateProperty);
            set => SetValue(TickLabelTemplateProperty, value);
        }
        /// <summary>
        /// The default is the one template instance that DefaultTickLabelTemplate builds at
        /// registration; a change queues a rebuild so existing labels pick up the new template.
        /// </summary>
        public static readonly DependencyProperty TickLabelTemplateProperty =
        DependencyProperty.Register(nameof(TickLabelTemplate), typeof(System.Windows.DataTemplate), typeof(DriveSpeedSlider),
            new PropertyMetadata(DefaultTickLabelTemplate, OnTickLabelTemplateChanged));

        public static void OnTickLabelTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DriveSpeedSlider)d;
            ctrl.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>((_ctrl) => _ctrl.UpdateTickLabels()), ctrl);
        }

        /// <summary>
        /// Builds a fresh template on each read: a vertical StackPanel holding one centered
        /// TextBlock with a 1-unit side margin, whose text binds to the content itself, which here
        /// is the label string CreateTick supplies.
        /// </summary>
        public static System.Windows.DataTemplate DefaultTickLabelTemplate
        {
            get
            {
                var template = new DataTemplate();
                var stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
                stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                text.SetValue(TextBlock.MarginProperty, new Thickness(1, 0, 1, 0));
                text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
                stackPanelFactory.AppendChild(text);

                template.VisualTree = stackPanelFactory;
                return template;
            }
        }

        [Description("Gets or sets the list of available drive speeds.")]
        [Category("Appearance")]
        public ObservableCollection<DriveSpeed> Speeds
        {
            get => (ObservableCollection<DriveSpeed>)GetValue(SpeedsProperty);
            set => SetValue(SpeedsProperty, value);
        }
        public static readonly DependencyProperty SpeedsProperty =
        DependencyProperty.Register(nameof(Speeds), typeof(IEnumerable<DriveSpeed>), typeof(DriveSpeedSlider),
            new PropertyMetadata(null, OnSpeedsChanged));

        public static void OnSpeedsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DriveSpeedSlider)d;

            // Detaches from the previous collection so edits to it no longer trigger rebuilds of
            // this control.
            if (e.OldValue is ObservableCollection<DriveSpeed> oldCollection)
            {
                oldCollection.CollectionChanged -= ctrl.SpeedsCollection_CollectionChanged;
            }

            if (e.NewValue is ObservableCollection<DriveSpeed> newCollection)
            {
                // Subscribes to in-place edits of the new collection, then queues one rebuild for
                // its current contents.
                newCollection.CollectionChanged += ctrl.SpeedsCollection_CollectionChanged;
                ctrl.Dispatcher.BeginInvoke(new Action<DriveSpeedSlider>((_ctrl) => _ctrl.UpdateTickLabels()), ctrl);
            }
        }

        private void SpeedsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change in the list, whatever its action, queues a full rebuild; the slider range
            // and all labels are recomputed from scratch.
            Dispatcher.BeginInvoke(new Action(() => UpdateTickLabels()));
        }

        [Description("Gets or sets the index of the selected DriveSpeed.")]
        [Category("Appearance")]
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }
        /// <summary>
        /// Defaults to -1, which matches no label index, so every label starts dimmed; the property
        /// binds two-way unless a binding says otherwise.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
        DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedIndexChanged));

        public static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (DriveSpeedSlider)d;
            int oldValue = (int)e.OldValue;
            int newValue = (int)e.NewValue;
            // Only opacity changes here; the labels are not rebuilt, so the index refers to
            // positions among the current canvas children.
            ctrl.UpdateSelectedTick(oldValue, newValue);
        }

        [Description("Gets or sets the style of the slider inside the DriveSpeedSlider.")]
        [Category("Appearance")]
        public Style SliderStyle
        {
            get => (Style)GetValue(SliderStyleProperty);
            set => SetValue(SliderStyleProperty, value);
        }
        public static readonly DependencyProperty SliderStyleProperty =
        DependencyProperty.Register(nameof(SliderStyle), typeof(Style), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        [Description("Gets or sets the style of the canvas with the tick labels.")]
        [Category("Appearance")]
        public Style TickLabelCanvasStyle
        {
            get => (Style)GetValue(TickLabelCanvasStyleProperty);
            set => SetValue(TickLabelCanvasStyleProperty, value);
        }
        public static readonly DependencyProperty TickLabelCanvasStyleProperty =
        DependencyProperty.Register(nameof(TickLabelCanvasStyle), typeof(Style), typeof(DriveSpeedSlider),
            new FrameworkPropertyMetadata(FrameworkElement.DefaultStyleKeyProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Recomputes the slider range and rebuilds every label from the current Speeds and
        /// ActualWidth. The slider runs from 0 to Count - 1, one step per speed, so with one speed
        /// or none the range is 0 and no labels are drawn. Example: 5 speeds on a 400-wide control
        /// give count 4, step 100 and middle 2; labels 0 and 4 sit flush at the edges and labels 1
        /// to 3 are centered near 100, 200 and 300.
        /// </summary>
        private void UpdateTickLabels()
        {
            if ((null == Speeds) || (Speeds.Count < 1))
            {
                slider.Maximum = 0;
            }
            else
            {
                slider.Maximum = Speeds.Count - 1;
            }

            // Old labels are discarded before the range check, so an empty or single-entry list
            // leaves the canvas empty.
            bottomTicksCanvas.Children.Clear();

            int count = (int)slider.Maximum;
            if (count > 0)
            {
                ContentPresenter tick = CreateTick(Speeds[0].ToString(), SelectedIndex == 0);
                tick.SetValue(Canvas.LeftProperty, 0.0d);
                bottomTicksCanvas.Children.Add(tick);
                // previousRight tracks the right edge of the last label that kept its text; a new
                // label must start strictly after it.
                double previousRight = tick.ActualWidth;

                // Inner labels must end at or before this limit, which is computed from the first
                // label's width.
                double rightBorder = this.ActualWidth - tick.ActualWidth;

                double step = this.ActualWidth / count;
                // count / 2 is integer division, so with count 5 middle is 2, not 2.5, and index 2
                // gets no nudge.
                double middle = count / 2;

                for (int i = 1; i < count; ++i)
                {
                    DriveSpeed drvSpeed = Speeds[i];
                    if (null != drvSpeed)
                    {
                        double center = i * step;

                        tick = CreateTick(drvSpeed.ToString(), SelectedIndex == i);
                        double left = center - (tick.ActualWidth / 2);
                        // Nudges each label toward the middle by one unit per index of distance:
                        // with middle 2, label 1 moves right by 1 and label 3 left by 1; a 30-wide
                        // label centered at 100 gets left 85 + 1 = 86.
                        if (i < middle)
                        {
                            left += middle - i;
                        }
                        else if (i > middle)
                        {
                            left -= i - middle;
                        }

                        // A label keeps its text only if it starts after the last kept label and
                        // ends within rightBorder; otherwise it is replaced by an empty-text label
                        // at the same spot, so the canvas still holds an entry for that index
                        // without overlapping text.
                        bool goodTick = ((left > previousRight) && ((left + tick.ActualWidth) <= rightBorder));

                        if (!goodTick)
                        {
                            tick = CreateTick("", SelectedIndex == i);

                            left = center - (tick.ActualWidth / 2);
                            if (i < middle)
                            {
                                left += middle - i;
                            }
                            else if (i > middle)
                            {
                                left -= i - middle;
                            }
                        }

                        tick.SetValue(Canvas.LeftProperty, left);

                        // Only labelled ticks advance previousRight, so a blanked tick never
                        // pushes later labels out.
                        if (goodTick)
                        {
                            previousRight = left + tick.ActualWidth;
                        }

                        bottomTicksCanvas.Children.Add(tick);
                    }
                }

                // The last speed is right-aligned to the control edge and skips the overlap check,
                // so its text is never blanked.
                tick = CreateTick(Speeds[count].ToString(), SelectedIndex == count);

                tick.SetValue(Canvas.LeftProperty, this.ActualWidth - tick.ActualWidth);

                bottomTicksCanvas.Children.Add(tick);
            }
        }

        /// <summary>
        /// Dims the old label to 0.5 and raises the new one to 1.0, the same opacities CreateTick
        /// uses. It does nothing before the canvas exists or holds labels, and ignores indices
        /// outside the current children.
        /// </summary>
        private void UpdateSelectedTick(int oldIndex, int newIndex)
        {
            if ((null != bottomTicksCanvas) && (bottomTicksCanvas.Children.Count > 0))
            {
                int len = bottomTicksCanvas.Children.Count;

                if ((oldIndex >= 0) && (oldIndex < len))
                {
                    bottomTicksCanvas.Children[oldIndex].Opacity = 0.5;
                }

                if ((newIndex >= 0) && (newIndex < len))
                {
                    bottomTicksCanvas.Children[newIndex].Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Builds one label from the current TickLabelTemplate, falling back to the default when it
        /// is null, with opacity 1.0 if selected or 0.5 otherwise.
        /// </summary>
        private ContentPresenter CreateTick(string text, bool bIsSelected)
        {
            System.Windows.DataTemplate template = TickLabelTemplate;
            if (null == template)
            {
                template = DefaultTickLabelTemplate;
            }

            ContentPresenter contentPresenter = new ContentPresenter
            {
                Content = text,
                ContentTemplate = template
            };
            contentPresenter.SetValue(OpacityProperty, (bIsSelected ? 1.0 : 0.5));
            contentPresenter.SetValue(Canvas.TopProperty, 0.0d);

            // Measuring with unlimited space and arranging at the desired size fills ActualWidth
            // before the label joins the canvas; UpdateTickLabels relies on that width to place
            // and overlap-check each label.
            contentPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            contentPresenter.Arrange(new Rect(0, 0, contentPresenter.DesiredSize.Width, contentPresenter.DesiredSize.Height));

            return contentPresenter;
        }
    }
}
