using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex.ExceptionHandling
{
	///<summary>Specific sink that logs Exceptions to a Windows Event Log.</summary>
	///<remarks>
	///<para>
	///You need administrative rights to write to an Event Log so your
	///application will frequently not have the needed permissions
	///to write to it. In that case a the Exception Handling Application
	/// Block will attempt to use the Application Log instead.
	///</para>
	///<para>
	///If the user account that is running the process has the rights to perform 
	///the embedded actions, then the logging should succeed.
	///Typically, the Everyone group has the right to write to the event log.
	///</para>
	///<para>
	///When logging to an event log, you should be aware that there is a limit to the number of characters that can be written as Exception Details.
	///Messages longer that 31,839 characters will be truncated.
	///Therefore, please be advised to keep your messages within this limit length when using the event log.
	///</para>
	///</remarks>
	[ExcludeFromCodeCoverage]
	public class EventLogExceptionSink : ExceptionSink
	{
		///<summary>Logs exception message to the specified source (Windows Event Log).</summary>
		///<param name="message">The message to log</param>
		///<param name="source">Application name reported as the event source</param>
		public override void LogException(string message, string source)
		{
			WriteToEventLog(message, source, EventLogEntryType.Error);
		}

		private static void WriteToEventLog(string message, string source, EventLogEntryType eventType)
		{
			EventLogOperations.Write(message, source, eventType);
		}
	}
}
