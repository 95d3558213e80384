using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MusicStudio.Codecs;
using MusicStudio.Interfaces;

namespace MusicStudio
{
    /// <summary>
    /// Holds one instance of each codec and device format the Features allow, created on first
    /// use. Pages load and store their settings on these shared instances.
    /// </summary>
    public static class CodecFactory
    {
        private static ReadOnlyCollection<ICodec> s_codecs;
        private static ReadOnlyCollection<ICodec> s_deviceFormats;

        public static ReadOnlyCollection<ICodec> Codecs
        {
            get
            {
                if (s_codecs == null)
                {
                    List<ICodec> codecs = new List<ICodec>();
                    if (AppInfo.Features.EnableMp3Support) codecs.Add(new MP3Codec());
                    if (AppInfo.Features.EnableWmaSupport) codecs.Add(new WMACodec());
                    if (AppInfo.Features.EnableWavSupport) codecs.Add(new WAVCodec());
                    if (AppInfo.Features.EnableOggSupport) codecs.Add(new OGGCodec());
                    if (AppInfo.Features.EnableFlacSupport) codecs.Add(new FLACCodec());
                    if (AppInfo.Features.EnableOpusSupport) codecs.Add(new OPUSCodec());
                    if (AppInfo.Features.EnableAacSupport) codecs.Add(new AACCodec());
                    if (AppInfo.Features.EnableApeSupport) codecs.Add(new APECodec());
                    s_codecs = codecs.AsReadOnly();
                }
                return s_codecs;
            }
        }

        /// <summary>
        /// Device presets, each offered when the codec it is built on is allowed.
        /// </summary>
        public static ReadOnlyCollection<ICodec> DeviceFormats
        {
            get
            {
                if (s_deviceFormats == null)
                {
                    List<ICodec> formats = new List<ICodec>();
                    if (AppInfo.Features.EnableAacSupport) formats.Add(new AppleFormat());
                    if (AppInfo.Features.EnableMp3Support) formats.Add(new AndroidFormat());
                    if (AppInfo.Features.EnableWmaSupport) formats.Add(new WindowsFormat());
                    s_deviceFormats = formats.AsReadOnly();
                }
                return s_deviceFormats;
            }
        }

        /// <summary>
        /// Name as shown ("MP3"), compared without case; null when no such codec is allowed.
        /// </summary>
        public static ICodec FindCodecByName(string sName)
        {
            return Find(codec => string.Equals(codec.Name, sName, StringComparison.OrdinalIgnoreCase));
        }

        public static ICodec FindCodecById(string sId)
        {
            return Find(codec => string.Equals(codec.ID, sId, StringComparison.OrdinalIgnoreCase));
        }

        private static ICodec Find(Predicate<ICodec> match)
        {
            foreach (ICodec codec in Codecs)
                if (match(codec)) return codec;
            foreach (ICodec codec in DeviceFormats)
                if (match(codec)) return codec;
            return null;
        }
    }
}
