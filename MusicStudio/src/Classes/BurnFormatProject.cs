/*
 * Holds the settings for burning a disc of compressed audio files, either in one codec or in mixed
 * formats. The constructor picks the mode from whether a codec is given. That choice fixes the
 * size estimate type and the analytics feature, and it later decides the ID and the track-list
 * text. CreateWorker hands the project to a BurnFormatWorker, and CleanUp releases the drive
 * selection after the base clean-up.
 */
using Common;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;
using MusicStudio.Interop;
using Adav2.Interop;
using Ash_Lang2.Interop;
using Codeman;
using Ash_Inet;

namespace MusicStudio.Classes
{
    class BurnFormatProject : MusicTracksProject, IProject, ISelectedDrive, ISelectedCodec
    {
        public BurnFormatProject(ICodec codec)
        {
            // A codec means single-format mode, estimated per codec, while null means mixed mode,
            // estimated per file. Only MP3Codec and WMACodec start an analytics feature.
            if (codec != null)
            {
                this.estimateType = EstimateType.CODEC;
                IsMixedMode = false;
                if (codec is MP3Codec)
                    AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_BURNMP3DISC);
                if (codec is WMACodec)
                    AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_BURNWMADISC);
            }
            else
            {
                this.estimateType = EstimateType.FILE;
                IsMixedMode = true;
                AshInetManager.AnalyticsManagerStartFeature(Features.MUSICSTUDIO_PROJECTS_BURNMIXEDFORMATDISC);
            }
            this.Codec = codec;
            Erase = false;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            CleanUpSelectedDrive();
        }

        public override string ID
        {
            get {
                // For example, a codec whose ID is "x" gives "burnxformat", and no codec gives
                // "burnmixedformat".
                if (Codec == null)
                    return "burnmixedformat";
                else
                    return "burn" + Codec.ID + "format";
            }
        }

        public override bool CanLeavePage(bool nextPage, IWizardPage page)
        {
            // Going back is always allowed; only forward moves go through the base checks.
            if (!nextPage)
                return true;

            if (!base.CanLeavePage(nextPage, page))
                return false;

            return base.CanLeavePage(nextPage, page);
        }

        public override IWorker CreateWorker()
        {
            return new BurnFormatWorker(this);
        }


        public Adav2.Interop.Drive SelectedDrive
        {
            get;
            set;
        }

        public ICodec Codec
        {
            get;
            set;
        }

        public override object TracklistDescription
        {
            get {
                // Codecs other than MP3Codec and WMACodec get no description (null).
                if (Codec == null)
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mixed.TracklistDescription", "Please add files for your mixed disc.");
                else if (Codec is MP3Codec)
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mp3.TracklistDescription", "Please add files for your MP3 disc.");
                else if (Codec is WMACodec)
                    return Lang._("MusicStudio.classes.BurnFormatProject.Wma.TracklistDescription", "Please add files for your WMA disc.");
                else
                    return null;
            }
        }

        public DriveSpeed SelectedSpeed
        {
            get;
            set;
        }

        public bool Erase
        {
            get;
            set;
        }

        public string DiscTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Mirrors the estimated size from the base project.
        /// </summary>
        public long DesiredSize
        {
            get { return EstimatedSize; }
        }

        public MusicStudio.Interop.MusicStudio.DriveChangedCallback DriveChangedCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Unregisters the drive-changed callback from MusicStudio.Interop.MusicStudio and drops
        /// the stored delegate.
        /// </summary>
        public void CleanUpSelectedDrive()
        {
            MusicStudio.Interop.MusicStudio.SetDriveChangedCallback(null);
            DriveChangedCallback = null;
        }

        /// <summary>
        /// Load and Store are empty, so nothing of this project is kept between sessions.
        /// </summary>
        public override void Load(string baseID)
        {
        }

        public override void Store(string baseID)
        {
        }
        public Types.DriveType DriveType
        {
            get { return Types.DriveType.WRITE; }
        }
        public bool IsMixedMode
        {
            get;
            set;
        }
    }
}
