/*
 * Checks a URI's scheme: returns true only when the URI and its scheme are non-null and the scheme
 * compares equal to the given text through string.CompareTo.
 */
using System;
using Peru;
using Uri = Peru.Uri;

namespace Common.FilesystemTreeview
{
    class utils
    {
        public static bool uriHasScheme(Uri uri, string scheme)
        {
            if (uri == null) return false;
            string s = uri.Scheme;
            if (s == null) return false;
            return s.CompareTo(scheme) == 0;
        }
    }
}
