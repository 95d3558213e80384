/*
 * Property attribute that marks a page member as an enabled-state override for the Help, Previous,
 * Next or Abort button. Several may sit on one property, and DefaultWizard looks them up by button
 * type.
 */
using System;

namespace Common.Wizard
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class PageButtonEnableOverride : Attribute
    {
        public enum PageButtonTypeEnum
        {
            ButtonHelp = 0,
            ButtonPrev,
            ButtonNext,
            ButtonAbort
        }

        public PageButtonTypeEnum ButtonType { get; set; }
        public PageButtonEnableOverride(PageButtonTypeEnum type) { ButtonType = type; }

    }
}
