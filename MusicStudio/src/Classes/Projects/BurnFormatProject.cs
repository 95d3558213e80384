/*
 * Implements a burn project for a disc of encoded files, either in one codec or in mixed formats
 * when no codec is given. The constructor uses the codec argument to choose between a per-codec
 * and a per-file size estimate and to set the mixed-mode flag. It also keeps the codec in a
 * read-only field so that the settings ID stays the same when Codec is changed later. Navigation
 * adds nothing to the base checks, the burn is handed to a worker built from this project, and the
 * needed size is the inherited estimate.
 */
using System.Windows;
using Adav2.Interop;
using Ash_Lang2.Interop;
using LangID2.Interop;
using MusicStudio.Codecs;
using MusicStudio.Dialogs;
using MusicStudio.Classes.Worker;
using MusicStudio.Interfaces;
using MusicStudio.Pages;

namespace MusicStudio.Classes.Projects
{
    class BurnFormatProject : BurnProjectBase, ISelectedCodec
    {
        #region Constructor
        /// <summary>
        /// A null codec selects the FILE estimate and mixed mode; any codec selects the CODEC
        /// estimate with mixed mode off.
        /// </summary>
        public BurnFormatProject(ICodec codec)
        {
            if (codec != null)
            {
                this.estimateType = EstimateType.CODEC;
                this.IsMixedMode = false;
            }
            else
            {
                this.estimateType = EstimateType.FILE;
                this.IsMixedMode = true;
            }
            
            this.Codec = codec;
            this.m_formatCodec = codec;
        }

        // The codec page clears Codec while it loads the codec settings under ID, so the ID
        // follows the codec the project was made for.
        private readonly ICodec m_formatCodec;

        #endregion

        /// <summary>
        /// Reads the read-only field rather than Codec. For example, a codec whose ID is "x" gives
        /// "burnxformat", and no codec gives "burnmixedformat".
        /// </summary>
        public override string ID
        {
            get 
            {
                if (this.m_formatCodec == null)
                {
                    return "burnmixedformat";
                }
                else
                {
                    // Each codec gets its own ID, so the ID depends on its ID.
                    return string.Format("burn{0}format", m_formatCodec.ID); 
                }
            }
        }

        /// <summary>
        /// Moving back is always allowed; moving forward depends only on the base checks, since
        /// this project adds none of its own.
        /// </summary>
        public override bool CanLeavePage(bool nextPage, Common.IWizardPage page)
        {
            if (!nextPage)
            {
                //back
                return true;
            }

            if (!base.CanLeavePage(nextPage, page))
            {
                return false;
            }
            return true;
        }

        public override IWorker CreateWorker()
        {
            return new BurnFormatWorker(this);
        }
        #region ISelectedCodec Members

        public ICodec Codec
        {
            get;
            set;
        }

        #endregion

        
        public override object TracklistDescription
        {
            get 
            {
                // Uses the current Codec, so the text follows later changes to it. Codecs other
                // than MP3 and WMA get null.
                if (this.Codec == null)
                {
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mixed.TracklistDescription", "Please add files for your mixed disc.");
                }
                else if (this.Codec is MP3Codec)
                {
                    return Lang._("MusicStudio.classes.BurnFormatProject.Mp3.TracklistDescription", "Please add files for your MP3 disc.");
                }
                else if (this.Codec is WMACodec)
                {
                    return Lang._("MusicStudio.classes.BurnFormatProject.Wma.TracklistDescription", "Please add files for your WMA disc.");
                }
                return null;
            }
        }

        public override long DesiredSize
        {
            // Uses the inherited size estimate in place of the base default of long.MaxValue.
            get { return this.EstimatedSize; }
        }

        #region Load/Store

        public override void Load(string baseID)
        {
            //keine Einstellungen hier.
        }

        public override void Store(string baseID)
        {
            //keine Einstellungen hier.
        }

        #endregion

        /// <summary>
        /// Set by the constructor from whether a codec was given; its public setter lets other code
        /// change it afterwards.
        /// </summary>
        public bool IsMixedMode { get; set; }
    }
}
