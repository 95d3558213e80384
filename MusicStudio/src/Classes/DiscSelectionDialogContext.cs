/*
 * Supplies the album list and the selected index that a disc selection dialog binds to. The list
 * is created empty in the constructor and filled by one of the InitAlbumList overloads. Both
 * overloads append to whatever entries are already present rather than replacing them.
 */
using System.Collections.ObjectModel;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using MusicStudio.Classes;
using MusicStudio.Interop;


using System.Collections.Generic;
using CdInfo.Interop;

namespace MusicStudio.Classes
{
    class DiscSelectionDialogContext : BaseBindingItem
    {
        #region Variables
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Exposed as CurrentAlbumList; because the collection is observable, additions appear in
        /// bound views without further notices.
        /// </summary>
        private ObservableCollection<CdInfoBackgroundWorker.AudioCdInfo> m_Albumlist;
        /// <summary>
        /// Starts at 0, and its setter raises no change notice.
        /// </summary>
        private int m_SelectedAlbumId;
        #endregion

        #region Constructor/Destructor
        public DiscSelectionDialogContext()
        {
            m_Albumlist = new ObservableCollection<CdInfoBackgroundWorker.AudioCdInfo>();
            m_SelectedAlbumId = 0;
        }
        ~DiscSelectionDialogContext()
        {
            m_Albumlist = null;
        }
        #endregion

        #region Properties
        public ObservableCollection<CdInfoBackgroundWorker.AudioCdInfo> CurrentAlbumList
        {
            get
            {
                // In the designer, three sample albums are added so that the list has entries to
                // render.
                if (IsInDesignMode)
                {
                    CdInfoBackgroundWorker.AudioCdInfo info = null;
                    info = new CdInfoBackgroundWorker.AudioCdInfo("Album 1");
                    m_Albumlist.Add(info);
                    info = new CdInfoBackgroundWorker.AudioCdInfo("Album 2");
                    m_Albumlist.Add(info);
                    info = new CdInfoBackgroundWorker.AudioCdInfo("Album 3");
                    m_Albumlist.Add(info);
                }

                return m_Albumlist;
            }
        }

        public int SelectedAlbumId
        {
            get
            {
                return m_SelectedAlbumId;
            }
            set
            {
                m_SelectedAlbumId = value;
            }
        }
        #endregion

        #region Methods
        public void InitAlbumList(List<CdInfoBackgroundWorker.AudioCdInfo> albums)
        {
            foreach (CdInfoBackgroundWorker.AudioCdInfo info in albums)
            {
                m_Albumlist.Add(info);
            }
        }

        /// <summary>
        /// Each AudioCDInfo is wrapped in a new AudioCdInfo through that type's converting
        /// constructor. A null list throws when the loop enumerates it.
        /// </summary>
        public void InitAlbumList(List<AudioCDInfo> albums)
        {
            foreach (AudioCDInfo info in albums)
            {
                m_Albumlist.Add(new CdInfoBackgroundWorker.AudioCdInfo(info));
            }
        }
        #endregion
    }
}
