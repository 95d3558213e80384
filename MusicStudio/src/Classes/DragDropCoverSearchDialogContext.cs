/*
 * Backs a cover search dialog. It wraps every available cover search provider in a
 * DragDropCoverSearchProvider and exposes the providers, the search text and the chosen cover
 * address for binding; in the designer it lists four named samples instead. This object owns the
 * wrappers and disposes them from its finalizer on the application dispatcher.
 */
using MusicStudio.Interop;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Ash_Lang2.Interop;
using System.Xaml;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Adav2.Interop;
using System.Windows.Threading;
using System.Windows.Controls;
using MusicStudio.Interop.Classes;

namespace MusicStudio.Classes
{
    internal class DragDropCoverSearchDialogContext : BaseBindingItem
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private string m_currentSearchString;
        private ObservableCollection<DragDropCoverSearchProvider> m_providers = new ObservableCollection<DragDropCoverSearchProvider>();

        public DragDropCoverSearchDialogContext()
        {
            CurrentSelectedCoverUriString = null;
            if (IsInDesignMode)
            {
                m_providers.Add(new DragDropCoverSearchProvider("Provider 123"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider XYZ"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider abc"));
                m_providers.Add(new DragDropCoverSearchProvider("Provider 987"));
                return;
            }
            // A null provider list counts as no providers and leaves the collection empty.
            List<CoversearchProvider> providers = MusicStudio.Interop.MusicStudio.CreateCovdersearchProviderList();
            if(providers != null)
            {
                foreach (CoversearchProvider provider in providers)
                { 
                    m_providers.Add(new DragDropCoverSearchProvider(provider));
                }
            }
        }

        ~DragDropCoverSearchDialogContext()
        {
            if(m_providers.Count > 0)
            {
                // The finalizer runs on the finalizer thread, so disposal and Clear are posted to
                // the dispatcher, the thread that owns the bound collection. When there is no
                // application or no dispatcher, the null checks skip the work and nothing is
                // disposed.
                Application.Current?.Dispatcher?.BeginInvoke(new System.Action(() => {
                    foreach (DragDropCoverSearchProvider provider in m_providers)
                    {
                        provider?.Dispose();
                    }
                    m_providers.Clear();
                })); 
            }
        }

        /// <summary>
        /// Starts null and, unlike CurrentSearchString, raises no change notice when set.
        /// </summary>
        public string CurrentSelectedCoverUriString
        {
            get;
            set;
        }

        public string CurrentSearchString
        {
            get
            {
                return m_currentSearchString;
            }
            set
            {
                m_currentSearchString = value;
                // Raises a change notice on every set, even when the value is unchanged.
                OnPropertyChanged("CurrentSearchString");
            }
        }
       
        public string DialogDescription
        {
            get
            {
                return Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.WindowDescriptionText", "Search online for the perfect album cover. We support you with the search!");
            }
        }

        public string DialogWarnText
        {
            get
            {
                return Lang._("MusicStudio.Dialogs.DragDropCoverSearchDialog.WarnText", "If you click on the links, you will leave the Pelmerel area.");
            }
        }
        public ObservableCollection<DragDropCoverSearchProvider> Providers { get { return m_providers; } }
    }
}
