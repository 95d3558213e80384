/*
 * Holds a track's amplitude values as two separate float arrays, one per stereo channel.
 */
using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;


namespace MusicStudio.Classes.Editor
{
	public class TrackAmplitudeData
	{
		public float[] LeftChannelAmplitude
        {
			get;
			set;
        }

		public float[] RightChannelAmplitude
		{
			get;
			set;
		}		
	}
}
