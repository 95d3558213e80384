/*
 * User control base that raises PropertyChanged with a given property name when derived classes
 * call OnPropertyChanged, and exposes a static design-mode flag that is computed once.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MusicStudio.Controls
{
    public class NotifyPropertyChangedUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        // Universal Flag!!!
        internal static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
