using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace Common
{
    /// <summary>
    /// Chromeless window with a registry of keyboard shortcuts: a key gesture is bound to a command
    /// name, and a key press matching it runs the command through the owner's handler, or through
    /// doExecuteShortCut when the binding has none.
    /// </summary>
    public class ChromelessShortCutWindow : ChromelessWindow
    {
        /// <summary>One registered shortcut; the text form is what the shortcut list shows.</summary>
        public class ShortCutBinding
        {
            public ShortCutBinding(object owner, string command, string description, KeyGesture gesture, Func<string, bool> execute)
            {
                Owner = owner;
                Command = command;
                Description = description;
                Gesture = gesture;
                Execute = execute;
            }

            public object Owner { get; private set; }
            public string Command { get; private set; }
            public string Description { get; private set; }
            public KeyGesture Gesture { get; private set; }
            public Func<string, bool> Execute { get; private set; }

            /// <summary>The gesture's own display name if it has one, else e.g. "Ctrl+Z".</summary>
            public string KeyText
            {
                get
                {
                    if (!string.IsNullOrEmpty(Gesture.DisplayString))
                        return Gesture.DisplayString;
                    return Gesture.GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
                }
            }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Description) ? KeyText : KeyText + "\t" + Description;
            }
        }

        private readonly List<ShortCutBinding> m_shortCuts = new List<ShortCutBinding>();

        /// <summary>The registered shortcuts, in the order they were added.</summary>
        public List<ShortCutBinding> GetShortCuts()
        {
            return new List<ShortCutBinding>(m_shortCuts);
        }

        protected virtual bool AddShortCut(KeyGesture gesture, string sCommand, string sDescription)
        {
            return AddShortCut(this, gesture, sCommand, sDescription);
        }

        public bool AddShortCut(object owner, KeyGesture gesture, string sCommand, string sDescription)
        {
            return AddShortCut(owner, gesture, sCommand, sDescription, null);
        }

        /// <summary>
        /// Refuses a binding without gesture or command, and a gesture (key and modifiers) that is
        /// already bound.
        /// </summary>
        public bool AddShortCut(object owner, KeyGesture gesture, string sCommand, string sDescription, Func<string, bool> execute)
        {
            if (gesture == null || string.IsNullOrEmpty(sCommand))
                return false;
            if (m_shortCuts.Exists(s => s.Gesture.Key == gesture.Key && s.Gesture.Modifiers == gesture.Modifiers))
                return false;
            m_shortCuts.Add(new ShortCutBinding(owner, sCommand, sDescription, gesture, execute));
            return true;
        }

        public void RemoveShortCutsOfObject(object owner)
        {
            m_shortCuts.RemoveAll(s => ReferenceEquals(s.Owner, owner));
        }

        public bool IsRegisteredShortCut(string sCommand)
        {
            return m_shortCuts.Exists(s => s.Command == sCommand);
        }

        /// <summary>Runs a command of a binding without handler of its own; returns true if handled.</summary>
        protected virtual bool doExecuteShortCut(string sCommand)
        {
            return false;
        }

        /// <summary>
        /// Runs after the focused element had the key, so keys a text box uses stay with it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            foreach (ShortCutBinding shortCut in GetShortCuts())
            {
                if (shortCut.Gesture.Matches(null, e))
                {
                    e.Handled = shortCut.Execute != null ? shortCut.Execute(shortCut.Command) : doExecuteShortCut(shortCut.Command);
                    return;
                }
            }
        }
    }
}
