/*
 * Defines a logger with one method per severity, plus two Exception overloads that take an
 * exception object or text.
 */
using System;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string text);
        void Debug(string text);
        void Error(string text);
        void Exception(Exception exception);
        void Exception(string text);
        void Warning(string text);
    }
}
