using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace GalvoMex.ExceptionHandling
{
	/// <summary>Specific sink that logs Exceptions to a Windows MessageBox.</summary>
	[ExcludeFromCodeCoverage]
	public class MessageBoxExceptionSink : ExceptionSink
	{
		///<summary>Logs exception messages to the currently assigned listeners.</summary>
		public override void LogException(string message, string source)
		{
			MessageBox.Show(message, string.Format("{0}:", source), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
