using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;


namespace MusicStudio.Controls
{
    /// <summary>
    /// Allows you to add a floating element on top of a hosting control for the sole purpose of display.  It
    /// does not allow mouse or keyboard events like the adorner control does.
    /// Usage:
    /// m_contentAdorner = new ContentAdorner(m_uploadButton, m_contentAdornerTemplate);
    /// m_contentAdorner.Content = <object containing floater display data>
    /// m_adornerLayer.Add(m_contentAdorner);
    /// 
    /// We needed a method to show a floating caption above a referenced control like scrollbar unlocked indicator next to the slider.
    /// ContentControl out of the box isn't layout friendly.  We can't use templates on the ContentControl because each time we set the Content to
    /// different data it treats it as a new object instance and the template no longer gets applied.  The object binding doesn't know to try the template 
    /// again and  even if it did, the switching back and forth of the floater caption data would cause a lot of constant flickering of the control.  
    /// Instead the template doesn't get set on the ContentControl.  Instead it is just handed to the ContentAdorner which hosts a ContentControl that 
    /// uses a persistent template to render the data passed to it.  We then populate the display data for the ContentControl instead of the Content object of the 
    /// ContentAdorner control.
    /// </summary>
    public class ContentAdorner : Adorner
    {
        /// <summary>
        /// The single hosted child; its template stays fixed while only Content changes, so
        /// switching data does not rebuild the template.
        /// </summary>
        private ContentControl m_child;
        private Point m_placementOffset = new Point(0, 0);

        public ContentAdorner(UIElement adornedElement, DataTemplate contentTemplate)
            : base(adornedElement)
        {
            m_child = new ContentControl();
            m_child.ContentTemplate = contentTemplate;
            // Leaves mouse input to the elements underneath.
            this.IsHitTestVisible = false;
			
            // Both logical and visual parenting are needed so the child inherits resources and is
            // measured and rendered.
            this.AddLogicalChild(m_child);
            this.AddVisualChild(m_child);
        }

        public void setContentTemplate(DataTemplate contentTemplate)
        {
            m_child.ContentTemplate = contentTemplate;
        }

        public object Content
        {
            get { return m_child.Content; }
            set { m_child.Content = value; }
        }

        public Point PlacementOffset
        {
            get { return m_placementOffset;}
            set 
            {
                // Point is a struct, so copying the coordinates into the field works the same as
                // assigning it.
                m_placementOffset.X = value.X;
                m_placementOffset.Y = value.Y;
                AdornerLayer theParent = this.Parent as AdornerLayer;
                if ( theParent != null )
                {
                    // The layer positions the adorner from GetDesiredTransform only when asked, so
                    // it is told to update here or the new offset would not show.
                    theParent.Update(this.AdornedElement);
                }
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Applied after the layer's own transform, so the offset is in pixels relative to the
            // adorned element's corner.
            result.Children.Add(new TranslateTransform(m_placementOffset.X, m_placementOffset.Y));
            return result;
        }

        /// <summary>
        /// Always returns the one child whatever the index, which is consistent with
        /// VisualChildrenCount being 1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return m_child;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

         protected override Size MeasureOverride(Size constraint)
         {
             m_child.Measure(constraint);
             // The adorner takes on the template's natural size rather than the adorned element's
             // size.
             return m_child.DesiredSize;
         }

         protected override Size ArrangeOverride(Size finalSize)
         {
             m_child.Arrange(new Rect(finalSize));
             return finalSize;
         }

    }
}
