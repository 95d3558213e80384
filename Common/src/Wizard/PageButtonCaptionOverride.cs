/*
 * Property attribute that marks a page member as a caption override for the Previous or Next
 * button; DefaultWizard looks it up through AnnotationOverrideHandler by button type.
 */
using System;

namespace Common.Wizard
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PageButtonCaptionOverride : Attribute
    {
        public enum PageButtonTypeEnum
        {
            ButtonPrev = 0,
            ButtonNext
        }

        public PageButtonTypeEnum ButtonType { get; set; }
        public PageButtonCaptionOverride(PageButtonTypeEnum type) { ButtonType = type; }
    }
}
