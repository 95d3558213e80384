/*
 * Wraps one CoversearchProvider for display: it supplies a name and a 48-pixel icon and opens a
 * browser search through the provider. The icon comes from an application resource keyed by the
 * display name when such a resource exists; otherwise it is built from icon bytes that the
 * provider renders. The wrapper owns the provider and disposes it once, through Dispose or the
 * finalizer.
 */
using MusicStudio.Interop.Classes;
using System;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using System.Windows;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MusicStudio.Classes
{
    public class DragDropCoverSearchProvider : BaseBindingItem, IDisposable
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private CoversearchProvider m_provider;
        private string m_content;
        private BitmapSource m_iconImage;

        protected bool m_bIsDisposed;

        public DragDropCoverSearchProvider(CoversearchProvider provider)
        {
            m_iconImage = null;
            m_provider = provider;
            // In the designer, a real provider is not queried, so Content and the icon stay unset.
            if (m_provider != null && !IsInDesignMode)
            {
                Content = m_provider.DisplayName;
                initIconImage();
            }
        }
        public DragDropCoverSearchProvider(string sDisplayName)
        {
            m_provider = null;
            Content = sDisplayName;
            // Designer constructor: it uses the loading image as the icon, and a resource of
            // another type yields null through the as cast.
            m_iconImage = System.Windows.Application.Current.Resources["MusicStudio.Style.LoadingControl.Image"] as BitmapSource;
        }

        ~DragDropCoverSearchProvider()
        {
            Dispose();
        }

        public string Content
        {
            get
            {
                return m_content;
            }
            protected set
            {
                m_content = value;
                OnPropertyChanged("Content");
            }
        }

        public BitmapSource IconImage { get { return m_iconImage; } }
        public void initIconImage()
        {
            // Spaces become underscores, so Content "Provider XYZ" looks up the key
            // "MusicStudio.Style.DragDropCoverSearchProvider.Icon.Provider_XYZ".
            string sResourceName = "MusicStudio.Style.DragDropCoverSearchProvider.Icon." + (Content.Replace(" ", "_"));
            if (System.Windows.Application.Current.Resources.Contains(sResourceName))
            {
                m_iconImage = (BitmapImage)System.Windows.Application.Current.Resources[sResourceName];
                if(m_iconImage != null) 
                    return;
            }

            // This fallback path needs a provider. The 48 by 48 size requested here matches the 48
            // passed to the conversion.
            byte[] arrData = m_provider.getIconData(new System.Drawing.Size(48, 48));
            m_iconImage = ImageHelper.byteArrayToBitmap(arrData, 48);
            arrData = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();

        }
        
        public DragDropCoverSearchProvider ItSelf { get{ return this; } }
        public bool searchWithDefaultBrowser(string sSearchString)
        {
            if (m_provider == null) return false;
            return m_provider.openBrowserWithSearchString(sSearchString);
        }
        /// <summary>
        /// Synchronized locks on this instance, so concurrent Dispose calls run this body one at a
        /// time; the flag turns every call after the first into a no-op.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void DisposeInstance()
        {
            if (!m_bIsDisposed)
            {
                m_iconImage = null;
                if(m_provider != null)
                {
                    m_provider.Dispose();
                }
                m_provider = null;
            }
            m_bIsDisposed = true;
        }

        public virtual void Dispose()
        {
            DisposeInstance();
            // After an explicit Dispose the finalizer is no longer needed, so it is suppressed.
            GC.SuppressFinalize(this);
        }

   }
}
