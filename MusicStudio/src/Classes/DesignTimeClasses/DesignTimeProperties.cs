/*
 * Adds an attached Background property that applies a brush to an element only inside a visual
 * designer and does nothing at runtime. Setting it in markup triggers
 * OnDesignTimeBackgroundChanged. That handler checks a cached design-mode flag and, if it is set,
 * copies the new brush into the element's own Background property by reflection.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;

namespace MusicStudio.Classes.DesignTimeClasses
{
    //This class can be used to add properties which are available in design mode, but dont alter the behaviour on runtime
    public static class DesignTimeProperties
    {
        private static bool? inDesignMode;

        private static bool InDesignMode
        {
            get
            {
                if (!inDesignMode.HasValue)
                {
                    DependencyProperty prop = DesignerProperties.IsInDesignModeProperty;
                    // The flag is read once from the default metadata of IsInDesignModeProperty
                    // for FrameworkElement, then cached in the nullable field for later calls.
                    inDesignMode = (bool) DependencyPropertyDescriptor.FromProperty(prop, typeof(FrameworkElement)).Metadata.DefaultValue;
                }

                return inDesignMode.GetValueOrDefault(false);
            }
        }

        public static DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(DesignTimeProperties), new PropertyMetadata(OnDesignTimeBackgroundChanged));

        public static Brush GetBackground(DependencyObject dependencyObject)
        {
            return (Brush)dependencyObject.GetValue(BackgroundProperty);
        }

        public static void SetBackground(DependencyObject dependencyObject, Brush value)
        {
            dependencyObject.SetValue(BackgroundProperty, value);
        }

        private static void OnDesignTimeBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!InDesignMode)
                return;

            // The element type must have a public property named Background; otherwise GetProperty
            // returns null and this line throws.
            d.GetType().GetProperty("Background").SetValue(d, e.NewValue, null);
        }
    }
}
