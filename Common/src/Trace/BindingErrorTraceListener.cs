using System.Diagnostics;
using System.Text;

namespace Common.Trace
{
    /// <summary>
    /// Writes WPF data binding errors to the log, one log line per trace message.
    /// </summary>
    public class BindingErrorTraceListener : TraceListener
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        private static BindingErrorTraceListener s_listener;
        private readonly StringBuilder m_message = new StringBuilder();

        /// <summary>Attaches the listener once to the data binding trace source, for errors.</summary>
        public static void SetTrace()
        {
            if (s_listener != null)
                return;
            s_listener = new BindingErrorTraceListener();
            PresentationTraceSources.Refresh();
            PresentationTraceSources.DataBindingSource.Listeners.Add(s_listener);
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
        }

        public override void Write(string message)
        {
            m_message.Append(message);
        }

        public override void WriteLine(string message)
        {
            m_message.Append(message);
            log.Error(m_message.ToString());
            m_message.Clear();
        }
    }
}
