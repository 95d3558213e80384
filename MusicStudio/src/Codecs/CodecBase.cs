/*
 * Gives every codec settings class a shared copy and equality scheme. Clone builds a new instance
 * of the runtime type and copies the numeric settings and the Dirty flag through the ICodec
 * interface. The Equals and GetHashCode pairs compare and hash the codec ID, device flag, those
 * settings and Dirty, so two codecs are equal only when all of them match.
 */
using System;
using System.Runtime.CompilerServices;
using MusicStudio.Classes;
using MusicStudio.Interfaces;

namespace MusicStudio.Codecs
{
    public class CodecBase : BaseBindingItem
    {
        public CodecBase()
        {
        }

        /// <summary>
        /// The runtime type must implement ICodec and have a public parameterless constructor, or
        /// the cast and Activator.CreateInstance fail. Values go through the new object's setters,
        /// so a codec whose setter ignores writes keeps its own fixed value.
        /// </summary>
        public MusicStudio.Interfaces.ICodec Clone()
        {
            MusicStudio.Interfaces.ICodec source = (MusicStudio.Interfaces.ICodec)this;
            MusicStudio.Interfaces.ICodec newCodec = (MusicStudio.Interfaces.ICodec)Activator.CreateInstance(this.GetType());

            newCodec.SampleRate = source.SampleRate;
            newCodec.Channels = source.Channels;
            newCodec.BytesPerSample = source.BytesPerSample;
            newCodec.AudioQuality = source.AudioQuality;
            newCodec.KBitRateNominal = source.KBitRateNominal;
            newCodec.KBitRateMin = source.KBitRateMin;
            newCodec.KBitRateMax = source.KBitRateMax;
            newCodec.Dirty = source.Dirty;
            return newCodec;
        }

        /// <summary>
        /// Two nulls are equal through the reference check, and one null is never equal. Dirty is
        /// part of the comparison, so an edited copy differs from its saved original.
        /// </summary>
        public bool Equals(MusicStudio.Interfaces.ICodec obj1, MusicStudio.Interfaces.ICodec obj2)
        {
            if (ReferenceEquals(obj1, obj2))
                return true;

            if (obj1 == null)
                return false;

            if (obj2 == null)
                return false;

            return obj1.ID.Equals(obj2.ID) &&
                obj1.IsDeviceFormat == obj2.IsDeviceFormat &&
                obj1.SampleRate == obj2.SampleRate &&
                obj1.Channels == obj2.Channels &&
                obj1.BytesPerSample == obj2.BytesPerSample &&
                obj1.AudioQuality == obj2.AudioQuality &&
                obj1.KBitRateNominal == obj2.KBitRateNominal &&
                obj1.KBitRateMin == obj2.KBitRateMin &&
                obj1.KBitRateMax == obj2.KBitRateMax &&
                obj1.Dirty == obj2.Dirty; 
        }
    
        public override bool Equals(object obj2)
        {
            return this.Equals(this as MusicStudio.Interfaces.ICodec, obj2 as MusicStudio.Interfaces.ICodec);
        }

        public bool Equals(MusicStudio.Interfaces.ICodec other)
        {
            return this.Equals(this as MusicStudio.Interfaces.ICodec, other);
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(this as MusicStudio.Interfaces.ICodec);
        }

        /// <summary>
        /// Sums the hash codes of the same members that Equals compares, so equal codecs hash
        /// alike; null hashes to 0.
        /// </summary>
        public int GetHashCode(MusicStudio.Interfaces.ICodec obj)
        {
            if (obj == null)
                return 0;

            return obj.ID.GetHashCode() + 
                obj.IsDeviceFormat.GetHashCode() +
                obj.SampleRate.GetHashCode() +
                obj.Channels.GetHashCode() +
                obj.BytesPerSample.GetHashCode() +
                obj.AudioQuality.GetHashCode() +
                obj.KBitRateNominal.GetHashCode() +
                obj.KBitRateMin.GetHashCode() +
                obj.KBitRateMax.GetHashCode() +
                obj.Dirty.GetHashCode();
        }
    }
}
