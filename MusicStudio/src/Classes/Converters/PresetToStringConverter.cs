/*
 * Turns a list of preset identifiers into a list of display texts with the same length and order,
 * for WPF bindings. Each identifier is matched exactly against a fixed set. preset_linear becomes
 * a dash, and each other known identifier becomes the result of Lang._ for its own key, with an
 * English text beside it. Anything unmatched, including null entries, takes the Custom settings
 * key instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using MusicStudio.Interop;
using Ash_Lang2.Interop;

namespace MusicStudio.Classes.Converters
{
    public class PresetToStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast, not checked. A list of another type throws InvalidCastException,
            // and a null value makes the loop throw NullReferenceException.
            List<string> oldPresets =(List<string>) value;
            // Results go into a new list, and the input list is left as it is.
            List<string> newPresets = new List<string>();
            string newValue="";
            foreach ( string val in oldPresets)
            {
                switch (val)
                {
                    // Matching is exact and case-sensitive, so Preset_Rock or an identifier with
                    // extra spaces falls to the default branch.
                    case "preset_linear": newValue = "-";  break;
                    case "preset_increasebass": newValue = Lang._("MusicStudio.Converter.Preset.IncreaseBass", "Increase Bass"); break;
                    case "preset_decreasebass": newValue = Lang._("MusicStudio.Converter.Preset.DecreaseBass", "Decrease Bass"); break;
                    case "preset_increaseheights": newValue = Lang._("MusicStudio.Converter.Preset.IncreaseHeights", "Increase Heights"); break;
                    case "preset_decreaseheights": newValue = Lang._("MusicStudio.Converter.Preset.DecreaseHeights", "Decrease Heights"); break;
                    case "preset_loudness": newValue = Lang._("MusicStudio.Converter.Preset.Loudness", "Loudness"); break;
                    case "preset_acoustic": newValue = Lang._("MusicStudio.Converter.Preset.Acoustic", "Acoustic"); break;
                    case "preset_dance": newValue = Lang._("MusicStudio.Converter.Preset.Dance", "Dance"); break;
                    case "preset_electronic": newValue = Lang._("MusicStudio.Converter.Preset.Electronic", "Electronic"); break;
                    case "preset_singing": newValue = Lang._("MusicStudio.Converter.Preset.Singing", "Singing"); break;
                    case "preset_hall": newValue = Lang._("MusicStudio.Converter.Preset.Hall", "Hall"); break;
                    case "preset_hiphop": newValue = Lang._("MusicStudio.Converter.Preset.Hiphop", "HipHop"); break;
                    case "preset_jazz": newValue = Lang._("MusicStudio.Converter.Preset.Jazz", "Jazz"); break;
                    case "preset_classic": newValue = Lang._("MusicStudio.Converter.Preset.Classic", "Classic"); break;
                    case "preset_latin": newValue = Lang._("MusicStudio.Converter.Preset.Latin", "Latin"); break;
                    case "preset_pop": newValue = Lang._("MusicStudio.Converter.Preset.Pop", "Pop"); break;
                    case "preset_rnb": newValue = Lang._("MusicStudio.Converter.Preset.RnB", "RnB"); break;
                    case "preset_rock": newValue = Lang._("MusicStudio.Converter.Preset.Rock", "Rock"); break;
                    case "preset_voice": newValue = Lang._("MusicStudio.Converter.Preset.Voice", "Voice"); break;
                    // Every identifier outside the list shares this one text, so two different
                    // custom presets look the same in the result.
                    default: newValue = Lang._("MusicStudio.Converter.Preset.Custom", "Custom settings"); break;
                }

                // Each input entry adds exactly one output item, so index i of the result belongs
                // to index i of the input.
                newPresets.Add(newValue);
            }
            return newPresets;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not implemented
            throw new NotImplementedException();
        }
    }
}
