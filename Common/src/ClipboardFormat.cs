/*
 * Lists clipboard data formats as byte-sized values. Text is 0 and each later member takes the
 * next number in declaration order, so Serializable is 20.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    public enum ClipboardFormat : byte
    {
        Text = 0,
        UnicodeText,
        Dib,
        Bitmap,
        EnhancedMetafile,
        MetafilePict,
        SymbolicLink,
        Dif,
        Tiff,
        OemText,
        Palette,
        PenData,
        Riff,
        WaveAudio,
        FileDrop,
        Locale,
        Html,
        Rtf,
        CommaSeparatedValue,
        StringFormat,
        Serializable
    }
}
