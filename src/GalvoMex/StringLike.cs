using Microsoft.VisualBasic.CompilerServices;

namespace GalvoMex {

	/// <summary>String pattern matching with the semantics of the Visual Basic Like operator:
	/// ? any single character, * zero or more characters, # any single digit, [charlist] / [!charlist] a character in / not in the list.</summary>
	public static class StringLike {

		/// <summary>How characters are compared.</summary>
		public enum CompareMethod {
			/// <summary>Ordinal, case-sensitive comparison.</summary>
			Binary,
			/// <summary>Case-insensitive comparison using the current culture.</summary>
			Text
		}

		/// <summary>Matches <paramref name="source"/> against <paramref name="pattern"/> ignoring case
		/// (callers upper-case a value and match it against mixed-case patterns).</summary>
		public static bool Like(string source, string pattern) {
			return Like(source, pattern, CompareMethod.Text);
		}

		/// <summary>Matches <paramref name="source"/> against <paramref name="pattern"/>; a null string is treated as empty.</summary>
		public static bool Like(string source, string pattern, CompareMethod compareMethod) {
			return LikeOperator.LikeString(source ?? string.Empty, pattern ?? string.Empty,
				compareMethod == CompareMethod.Text ? Microsoft.VisualBasic.CompareMethod.Text : Microsoft.VisualBasic.CompareMethod.Binary);
		}
	}
}
