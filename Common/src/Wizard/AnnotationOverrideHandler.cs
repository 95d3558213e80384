/*
 * Lets a wizard page object override its button enabled state, button captions and page
 * transitions by marking its own public properties with attributes. Each lookup walks the object's
 * public properties by reflection and checks every custom attribute, inherited ones included, for
 * a matching override. It then reads the first matching property's value, so when several match,
 * the order reflection returns the properties in decides which wins. Reading goes through private
 * helpers that throw a plain Exception if the matched property has no getter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Media.Animation;

namespace Common.Wizard
{

    public class AnnotationOverrideHandler
    {
        private static Storyboard getStoryboardFromProperty(object obj, PropertyInfo info)
        {
            if (!info.CanRead)
            {
                throw new System.Exception("property for Storyboard not readable: " + info.ToString());
            }
            // The as cast returns null when the property value is not a Storyboard, rather than
            // throwing.
            return info.GetValue(obj, null) as Storyboard;
        }

        private static string getStringFromProperty(object obj, PropertyInfo info)
        {
            if (!info.CanRead)
            {
                throw new System.Exception("property for string is not readable: " + info.ToString());
            }
            return info.GetValue(obj, null) as string;
        }

        private static bool getBoolFromProperty(object obj, PropertyInfo info)
        {
            if (!info.CanRead)
            {
                throw new System.Exception("property for bool is not readable: " + info.ToString());
            }
            // The unboxing cast throws when the property value is null or not a bool.
            return (bool)info.GetValue(obj, null);
        }

        /// <summary>
        /// When a property carries PageButtonEnableOverride for buttonType, returns true and writes
        /// that property's value into bResult. Otherwise returns false and leaves bResult
        /// unchanged, so callers preset it with their default.
        /// </summary>
        public static bool TryGetOverriageButtonEnabled(object obj, PageButtonEnableOverride.PageButtonTypeEnum buttonType, ref bool bResult)
        {
            foreach (PropertyInfo info in obj.GetType().GetProperties())
            {
                foreach (Attribute attribute in info.GetCustomAttributes(true))
                {
                    PageButtonEnableOverride overrideStyle = attribute as PageButtonEnableOverride;
                    if (overrideStyle != null && overrideStyle.ButtonType == buttonType)
                    {
                        bResult = getBoolFromProperty(obj, info);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns string.Empty when no property carries a matching caption override. A matching
        /// property whose value is null or not a string yields null instead, so the two cases
        /// differ.
        /// </summary>
        public static string TryGetOverrideButtonCaption(object obj, PageButtonCaptionOverride.PageButtonTypeEnum buttonType)
        {
            foreach (PropertyInfo info in obj.GetType().GetProperties())
            {
                foreach (Attribute attribute in info.GetCustomAttributes(true))
                {
                    PageButtonCaptionOverride overrideStyle = attribute as PageButtonCaptionOverride;
                    if (overrideStyle != null && overrideStyle.ButtonType == buttonType)
                    {
                        return getStringFromProperty(obj, info);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// onEnter and onNext pick one of four transition types; for example, onEnter false and
        /// onNext true matches only FadeOutNextPage. Non-matching attributes are skipped and the
        /// search goes on, and null means no override was found.
        /// </summary>
        public static Storyboard TryGetOverrideStoryboard(object obj, bool onEnter, bool onNext)
        {
            foreach (PropertyInfo info in obj.GetType().GetProperties())
            {
                foreach (Attribute atttribute in info.GetCustomAttributes(true))
                {
                    PageTransitionOverride overrideStyle = atttribute as PageTransitionOverride;
                    if (overrideStyle != null)
                    {
                        switch (overrideStyle.TransitionType)
                        {
                            case PageTransitionOverride.TransitionTypeEnum.FadeInNextPage:
                                if (onEnter && onNext)
                                {
                                    return getStoryboardFromProperty(obj, info);
                                }
                                break;
                            case PageTransitionOverride.TransitionTypeEnum.FadeInPrevPage:
                                if (onEnter && !onNext)
                                {
                                    return getStoryboardFromProperty(obj, info);
                                }
                                break;
                            case PageTransitionOverride.TransitionTypeEnum.FadeOutNextPage:
                                if (!onEnter && onNext)
                                {
                                    return getStoryboardFromProperty(obj, info);
                                }
                                break;
                            case PageTransitionOverride.TransitionTypeEnum.FadeOutPrevPage:
                                if (!onEnter && !onNext)
                                {
                                    return getStoryboardFromProperty(obj, info);
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }
    }
}
