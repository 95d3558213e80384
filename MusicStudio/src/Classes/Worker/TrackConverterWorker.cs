using System.Windows.Forms;
using Peru;
using CueSheet.Interop;

using CueSheet.Interop.Classes;
using MusicStudio.Interop.Classes;
using MusicStudio.Interop;
using MusicStudio.Interfaces;

namespace MusicStudio.Classes.Worker
{
	/// <summary>
	/// Background worker that holds one TrackConverter.
	/// </summary>
	public class TrackConverterWorker : Common.BackgroundWorkerEx
	{
        public TrackConverterWorker()
            : base()
        {
	        base.WorkerSupportsCancellation = true;
        }
		

        /// <summary>
        /// This constructor chains to the parameterless one, so WorkerSupportsCancellation
        /// is enabled here as well.
        /// </summary>
        public TrackConverterWorker(TrackConverter converter)
            : this()
        {
			this.TrackConverter = converter;
        }

		/// <summary>
		/// The TrackConverter-object
		/// </summary>
		public TrackConverter TrackConverter { get; set; }
	}
}
