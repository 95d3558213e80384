using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MusicStudio.Classes
{
    /// <summary>
    /// Base for bindable items; any raised property change also marks the item dirty.
    /// </summary>
    public class BaseBindingItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Interface implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event argument cache, entries created only in case used (lazy invoke)
        /// </summary>
        private readonly Dictionary<string, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

        /// <summary>
        /// Dirty attribute
        /// </summary>
        /// <value><c>true</c> if dirty; otherwise, <c>false</c>.</value>
        public bool Dirty { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is in design mode.
        /// </summary>
        /// <value><c>true</c> if this instance is in design mode; otherwise, <c>false</c>.</value>
        public static readonly bool IsInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public BaseBindingItem()
        {
            // New items start dirty.
            Dirty = true;
        }

        /// <summary>
        /// Virtual method to intercept the OnPropertyChanged for inherited subclasses
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="name"> </param>
        protected virtual void OnPropertyChanged(string name)
        {
            // The handler is copied to a local so that a subscriber leaving between the check and
            // the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            // Dirty is set for every raised change, whether or not a handler is attached.
            Dirty = true;
            if (handler == null || _propertyChangedArgsCache == null)
            {
                return;
            }
            // One event args object per property name is kept and reused for every later change.
            if (!_propertyChangedArgsCache.ContainsKey(name))
            {
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);
            }

            handler(this, _propertyChangedArgsCache[name]);
        }
    }
}
