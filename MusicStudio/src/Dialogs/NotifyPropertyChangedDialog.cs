/*
 * Base for dialogs that bind to their own properties: it adds INotifyPropertyChanged on top of
 * BaseDialog, and subclasses call firePropertyChanged from their property setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MusicStudio.Dialogs
{
    public class NotifyPropertyChangedDialog : BaseDialog, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Dictionary<String, PropertyChangedEventArgs> _propertyChangedArgsCache = new Dictionary<string, PropertyChangedEventArgs>();

        public NotifyPropertyChangedDialog()
        {
        }

        public NotifyPropertyChangedDialog(string helpTopic) : base(helpTopic)
        {
        }

        /// <summary>
        /// Does nothing without subscribers. Otherwise one event argument object per property name
        /// is created on first use and reused for later notifications of that name.
        /// </summary>
        protected void firePropertyChanged(String name)
        {
            var ev = PropertyChanged;
            if (ev == null || _propertyChangedArgsCache == null)
                return;

            // HINT: _propertyChangedArgsCache has no importance for the functionality since PropertyChangedEventArgs is nothing but a wapper for the string 'name'.
            if (!_propertyChangedArgsCache.ContainsKey(name))
                _propertyChangedArgsCache[name] = new PropertyChangedEventArgs(name);

            ev.Invoke(this, _propertyChangedArgsCache[name]);
        }
    }
}
