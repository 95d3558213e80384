/*
 * Exposes the equalizer presets and forwards filter calls to static methods of Equalizer. Init
 * fills Presets with the Preset enum names in value order and then appends one empty entry. As a
 * result, list index i names preset value i for every index below PresetAudioToolsCount.
 */
using MusicStudio.Interop.Classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MusicStudio.Classes
{
    /// <summary>
    /// An immutable named set of decibel values, one per frequency band; the array is stored as
    /// passed, not copied.
    /// </summary>
    public class EqualizerData
    {
        private double[] m_DBOfFrequencies;
        private string m_Name = string.Empty;
        private int m_ID = -1;

        public EqualizerData(string sName, int nID, double[] aDBOfFrequencies)
        {
            m_Name = sName;
            m_ID = nID;
            m_DBOfFrequencies = aDBOfFrequencies;
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public int ID
        {
            get
            {
                return m_ID;
            }
        }

        public double[] DBOfFrequencies
        {
            get
            {
                return m_DBOfFrequencies;
            }
        }
    }

    public class EqualizerFactory
    {
        private int m_PresetAudioToolsCount;

        public void Init()
        {
            string[] names = Enum.GetNames(typeof(Preset));
            m_Presets = names.ToList<string>();
            // With 19 enum members, the count is 19 and Presets ends with 20 entries, the last one
            // empty. Before Init runs, the list is empty and the count is zero.
            m_PresetAudioToolsCount = m_Presets.Count;
            m_Presets.Add("");
        }

        private List<string> m_Presets = new List<string>();
        public List<string> Presets
        {
            get { return m_Presets; }
        }

        public int PresetAudioToolsCount
        {
            get { return m_PresetAudioToolsCount; }
        }

        public enum Preset
        {
            preset_linear   = 0,
            preset_increasebass,
            preset_decreasebass,
            preset_increaseheights,
            preset_decreaseheights,
            preset_loudness,
            preset_acoustic,
            preset_dance,
            preset_electronic,
            preset_singing,
            preset_hall,
            preset_hiphop,
            preset_jazz,
            preset_classic,
            preset_latin,
            preset_pop,
            preset_rnb,
            preset_rock,
            preset_voice,
        };

        public void ReleaseEqualizer()
        {
            Equalizer.Release();
        }

        public bool SetEqualizerFilter(Preset preset)
        {
            // The enum value is passed as its integer, so preset_linear is 0 and preset_voice is
            // 18.
            return Equalizer.SetEqualizerFilter((int)preset);
        }

        public int GetFilterCount()
        {
            return Equalizer.GetFilterCount();
        }

        public double GetDB(int index)
        {
            return Equalizer.GetDB(index);
        }

        public int FitInPresetsFilter(double[] fDB)
        {
            // Only the first ten entries are read, so the array needs at least ten values or an
            // IndexOutOfRangeException is thrown; any extra entries are ignored.
            return Equalizer.FitInPresetsFilter(fDB[0], fDB[1], fDB[2], fDB[3], fDB[4], fDB[5], fDB[6], fDB[7], fDB[8], fDB[9]);
        }
    }
}
