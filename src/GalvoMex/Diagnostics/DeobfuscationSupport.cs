using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace GalvoMex.Diagnostics
{
	[ExcludeFromCodeCoverage]
	public static class DeobfuscationSupport
	{
		/// <summary>
		/// Initializes the <see cref="DeobfuscationSupport"/> object and reads in the symbol table.
		/// </summary>
		/// <param name="data">The stream with the symbol table in it.</param>
		public static void Initialize(Stream data)
		{
		}

		/// <summary>
		/// Maps an obfuscated string to a non-obfuscated one.
		/// </summary>
		public static string Map(string text)
		{
			return text;
		}
	}
}
