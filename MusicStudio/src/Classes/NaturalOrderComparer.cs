/*
 * Orders MusicTrack items for sorting, as both a typed and an untyped comparer. The chosen
 * property, file date/time or length, is compared first, and ties fall through to comparing the
 * string form of SourceURI. That string step uses Windows shell logical ordering, except in design
 * mode. Descending order comes from swapping the two operands rather than negating results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace MusicStudio.Classes
{
    // https://learn.microsoft.com/en-us/dotnet/api/system.windows.data.collectionviewsource.sortdescriptions#examples

    /// <seealso href="https://learn.microsoft.com/en-us/windows/win32/api/shlwapi/nf-shlwapi-strcmplogicalw" />
    internal sealed class NaturalOrderComparer : IComparer<MusicTrack>, IComparer
    {
        private SortProperty propertyName = default!;
        private ListSortDirection sortDirection = default!;

        public enum SortProperty
        {
            FilenameWithoutExtension,
            FileDateTime,
            Length
        }

        public NaturalOrderComparer(SortProperty property, ListSortDirection direction)
        {
            propertyName = property;
            sortDirection = direction;
        }

        public int Compare(object a, object b)
        {
            // Arguments that are not MusicTrack become null through the as cast before reaching
            // the typed overload.
            return Compare(a as MusicTrack, b as MusicTrack);
        }

        public int Compare(MusicTrack? a, MusicTrack? b)
        {
            // Swapping for descending reverses every comparison below: lengths 3 and 5 become 5
            // against 3, giving a positive result, so the longer track sorts first.
            var x = (sortDirection == ListSortDirection.Ascending) ? a : b;
            var y = (sortDirection == ListSortDirection.Ascending) ? b : a;

            if (propertyName == SortProperty.FileDateTime)
            {
                var result1 = x!.FileDateTime.CompareTo(y!.FileDateTime);
                if (result1 != 0)
                {
                    return result1;
                }
            }
            else if (propertyName == SortProperty.Length)
            {
                var result2 = x!.Length.CompareTo(y!.Length);
                if (result2 != 0)
                {
                    return result2;
                }
            }

            // Reached on a property tie, or directly for FilenameWithoutExtension, which has no
            // branch of its own.
            string aString = x?.SourceURI?.ToString()!;
            string bString = y?.SourceURI?.ToString()!;
            int result = 0;
            // Equal strings, including both null, leave the result at 0.
            if (aString != bString)
            {
                // A null URI string sorts after any non-null one.
                if (aString is null)
                {
                    result = 1;
                }
                else if (bString is null)
                {
                    result = -1;
                }
                else
                {
                    if (AppInfo.IsDesignMode)
                    {
                        // Design mode skips the native call; culture comparison puts "Track10"
                        // before "Track2".
                        result = string.Compare(aString, bString);
                    }
                    else
                    {
                        // Digit runs compare numerically here, so "Track2" precedes "Track10".
                        result = SafeNativeMethods.StrCmpLogicalW(aString, bString);
                    }
                }
            }
            return result;
        }

        [SuppressUnmanagedCodeSecurity]
        internal static class SafeNativeMethods
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);
        }
    }
}
