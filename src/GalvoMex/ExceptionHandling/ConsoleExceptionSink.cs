using System;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex.ExceptionHandling
{
	///<summary>Specific sink that logs Exceptions to the console.</summary>
	[ExcludeFromCodeCoverage]
	public class ConsoleExceptionSink : ExceptionSink
	{
		///<summary>Logs exception messages to the currently assigned listeners.</summary>
		public override void LogException(string message, string source)
		{
			Console.WriteLine("{0}: {1}", DateTime.Now.ToString("g"), message);
		}
	}
}
