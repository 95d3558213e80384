/*
 * Forwards messages at five levels to the object held by Peru.LogManager.Instance, tagging each
 * with the component name given to the constructor. Every method first passes a level name and the
 * text to writeDebugLine, then casts Instance to Peru.Log and calls the matching method. Both
 * Exception overloads go to logException; the overload taking an Exception first turns it into
 * text through ExceptionLogger.
 */
using System;
using Common.Logging.Interfaces;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Common.Logging.Classes
{
	public class Log : ILog
	{
		string Component { get; set;}
		public Log(string component)
		{
			Component = component;
		}

		private void writeDebugLine(string sType, string sText)
		{
		}

		public void Info(string text)
		{
			writeDebugLine("Info", text);
			((Peru.Log)Peru.LogManager.Instance).logInfo(Component, text);
		}

		public void Debug(string text)
		{
			writeDebugLine("Debug", text);
			((Peru.Log)Peru.LogManager.Instance).logDebug(Component, text);
		}

		public void Error(string text)
		{
			writeDebugLine("Error", text);
			((Peru.Log)Peru.LogManager.Instance).logError(Component, text);
		}

		public void Exception(Exception exception)
		{
			String sMessage = ExceptionLogger.getExceptionStringForLogging(exception);
			writeDebugLine("Exception", sMessage);
			((Peru.Log)Peru.LogManager.Instance).logException(Component, sMessage);
		}

		public void Warning(string text)
		{
			writeDebugLine("Warning", text);
			((Peru.Log)Peru.LogManager.Instance).logWarning(Component, text);
		}

		public void Exception(string text)
		{
			writeDebugLine("Exception", text);
			((Peru.Log)Peru.LogManager.Instance).logException(Component, text);
		}
	}
}
