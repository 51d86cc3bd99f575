using System;

namespace GalvoMex
{
	/// <summary>
	/// A failed result with its error and, where there is one, the exception that caused it.
	/// </summary>
	public class FailedResult : Result
	{
		private readonly string error;

		/// <summary>
		/// Gets the exception that caused the failure, if any.
		/// </summary>
		public Exception Exception { get; private set; }

		public override bool IsOk { get { return false; } }

		public override bool NotConnected { get { return false; } }

		public override string Error { get { return error; } }

		public FailedResult(Exception ex) : base(0)
		{
			Exception = ex;
			error = ex == null ? string.Empty : ex.Message;
		}

		/// <summary>
		/// Creates a failed result; the error is formatted only when arguments are given.
		/// </summary>
		public FailedResult(string error, params object[] args) : base(0)
		{
			this.error = Format(error, args);
		}

		public FailedResult(Exception ex, string error, params object[] args) : base(0)
		{
			Exception = ex;
			this.error = Format(error, args);
		}

		private static string Format(string error, object[] args)
		{
			if (error == null || args == null || args.Length == 0)
				return error ?? string.Empty;
			return string.Format(error, args);
		}

		public override string ToString() { return Error; }
	}
}
