using System;
using System.Text;

namespace Common.Logging.Classes
{
    /// <summary>
    /// Formats an exception for the log: type, message and stack trace, then each inner exception
    /// the same way.
    /// </summary>
    public static class ExceptionLogger
    {
        public static string getExceptionStringForLogging(Exception exception)
        {
            if (exception == null)
                return "unknown exception";
            StringBuilder text = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                    text.Append(Environment.NewLine + "Inner exception: ");
                text.Append(e.GetType().FullName + ": " + e.Message);
                if (e.StackTrace != null)
                    text.Append(Environment.NewLine + e.StackTrace);
            }
            return text.ToString();
        }
    }
}
