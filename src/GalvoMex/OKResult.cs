/*
 * Represents success as a Result whose IsOk is true, NotConnected false and Error empty, shared
 * through one static instance.
 */
namespace GalvoMex
{
	/// <summary>
	/// A successful result.
	/// </summary>
	public class OKResult : Result
	{
		private static readonly OKResult instance = new OKResult();

		/// <summary>
		/// Gets the shared instance.
		/// </summary>
		public static OKResult Instance { get { return instance; } }

		public override bool IsOk { get { return true; } }

		public override bool NotConnected { get { return false; } }

		public override string Error { get { return string.Empty; } }

		/// <summary>
		/// Protected, so code outside derived classes uses Instance, which is built with
		/// recordsAffected 0.
		/// </summary>
		protected OKResult(int recordsAffected = 0) : base(recordsAffected) { }

		public override string ToString() { return "OK"; }
	}
}
