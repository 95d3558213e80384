/*
 * Swaps sets of resource dictionaries in and out of a FrameworkElement's or the Application's
 * resources. Setting the attached CurrentThemeDictionaries property on an element, or calling
 * ApplyApplicationTheme, runs ApplyTheme. ApplyTheme first undoes the previous theme by removing
 * each dictionary it added earlier and putting back the one that dictionary replaced, then merges
 * one new dictionary per URI. The private ThemeResourceDictionary type marks these additions,
 * which is how the next call recognizes them. Failures are logged rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

namespace Common
{
    internal class XamlThemeSelector : DependencyObject
    {
        #region ThemeResourceDictionary
        /// <summary>
        /// Marker type: ApplyTheme recognizes its own additions by this type and uses
        /// ReplacedDictionary to restore the original dictionary on the next call.
        /// </summary>
        private class ThemeResourceDictionary : ResourceDictionary
        {
            /// <summary>
            /// The dictionary that was replaced by this dictionary.
            /// </summary>
            public ResourceDictionary ReplacedDictionary { get; set; }
        }
        #endregion

        #region fields

        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region Dependency Properties
        /// <summary>
        /// The default value is an empty list. The callback runs only when a different list is
        /// assigned, so editing the current list in place does not reapply the theme.
        /// </summary>
        public static readonly DependencyProperty CurrentThemeDictionariesProperty =
            DependencyProperty.RegisterAttached(
            "CurrentThemeDictionaries",
            typeof(List<Uri>),
            typeof(XamlThemeSelector),
            new UIPropertyMetadata(new List<Uri>(), CurrentThemeDictionariesChanged));

        public static List<Uri> GetCurrentThemeDictionaries(DependencyObject obj)
        {
            return (List<Uri>)obj.GetValue(CurrentThemeDictionariesProperty);
        }

        public static void SetCurrentThemeDictionaries(DependencyObject obj, List<Uri> value)
        {
            obj.SetValue(CurrentThemeDictionariesProperty, value);
        }

        private static void CurrentThemeDictionariesChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElement targets are themed; other DependencyObjects are ignored
            // without logging. The URIs are reread through the getter rather than taken from
            // e.NewValue.
            if (obj is FrameworkElement)
            {
                var resourceUris = GetCurrentThemeDictionaries(obj);
                if (!ApplyTheme((obj as FrameworkElement).Resources, resourceUris))
                {
                    log.Error("Cannot set theme to Element \"" + (obj as FrameworkElement).Name + "\" (" + obj.GetType().ToString() + ") = " + (resourceUris != null ? string.Join(", ", resourceUris) : "null"));
                }
            }
        }

        private static bool ApplyTheme(ResourceDictionary targetElementResourced, List<Uri> dictionaryUris)
        {
            if (targetElementResourced == null)
                return false;
            try
            {
                // BeginInit here and EndInit in finally bracket all removals and insertions as one
                // batch; EndInit runs even when an exception is thrown partway.
                targetElementResourced.BeginInit();
                // ToList takes a snapshot of the theme dictionaries before the loop, because this
                // loop removes from MergedDictionaries and enumerating it directly would then
                // fail.
                foreach (ThemeResourceDictionary dictionary in targetElementResourced.MergedDictionaries.OfType<ThemeResourceDictionary>().Select(delegate(ThemeResourceDictionary dictionary)
                {
                    return dictionary;
                }).ToList())
                {
                    int index = targetElementResourced.MergedDictionaries.IndexOf(dictionary);
                    targetElementResourced.MergedDictionaries.Remove(dictionary);
                    if (dictionary.ReplacedDictionary != null)
                    {
                        // The index is checked against the shortened list. If the removed
                        // dictionary was last, index equals Count, so the original is appended,
                        // which puts it back at the same end position.
                        if ((index >= 0) && (index <= targetElementResourced.MergedDictionaries.Count - 1))
                        {
                            targetElementResourced.MergedDictionaries.Insert(index, dictionary.ReplacedDictionary);
                        }
                        else
                        {
                            targetElementResourced.MergedDictionaries.Add(dictionary.ReplacedDictionary);
                        }
                    }
                }

                if (dictionaryUris != null)
                {
                    foreach (var uri in dictionaryUris)
                    {
                        if (uri != null)
                        {
                            var newDictionary = new ThemeResourceDictionary
                            {
                                Source = uri
                            };
                            int index = -1;
                            var uriName = Path.GetFileName(uri.OriginalString);
                            // Only the first non-theme dictionary whose source file name matches
                            // exactly (case-sensitive) is replaced. Example: merged [A, B.xaml, C]
                            // and a URI ending in B.xaml removes B at index 1, leaving [A, C],
                            // then inserts the new dictionary at 1, giving [A, newB, C].
                            foreach (ResourceDictionary previousDictionary in targetElementResourced.MergedDictionaries)
                            {
                                if ((!(previousDictionary is ThemeResourceDictionary)) &&
                                    previousDictionary.Source != null &&
                                    Path.GetFileName(previousDictionary.Source.OriginalString).Equals(uriName))
                                {
                                    newDictionary.ReplacedDictionary = previousDictionary;
                                    index = targetElementResourced.MergedDictionaries.IndexOf(previousDictionary);
                                    targetElementResourced.MergedDictionaries.Remove(previousDictionary);
                                    break;
                                }
                            }
                            // A file named theme.xaml, compared case-insensitively, always goes to
                            // the front regardless of what it replaced; an unmatched URI is
                            // appended at the end.
                            if (uriName.ToLower() == "theme.xaml")
                            {
                                targetElementResourced.MergedDictionaries.Insert(0, newDictionary);
                            }
                            else if ((index >= 0) && (index <= targetElementResourced.MergedDictionaries.Count - 1))
                            {
                                targetElementResourced.MergedDictionaries.Insert(index, newDictionary);
                            }
                            else
                            {
                                targetElementResourced.MergedDictionaries.Add(newDictionary);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false; dictionary changes already made
                // in this call stay in place.
                log.Exception(ex);
                return false;
            }
            finally
            {
                targetElementResourced.EndInit();
            }
        }

        public static void ApplyApplicationTheme(Application targetApp, List<Uri> dictionaryUris)
        {
            // A null application is ignored silently, while a failed apply is logged together with
            // the URI list.
            if (targetApp == null)
                return;
            if (!ApplyTheme(targetApp.Resources, dictionaryUris))
            {
                log.Error("Cannot set theme to Application: " + (dictionaryUris != null ? string.Join(", ", dictionaryUris) : "null"));
            }
        }
        #endregion
    }
}
