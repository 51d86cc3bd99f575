namespace GalvoMex.DataAccess
{
	/// <summary>
	/// A data operation that failed because the server chose it as a deadlock victim; it may be tried again.
	/// </summary>
	public class DeadlockResult : FailedResult, ITransientFailedResult
	{
		public DeadlockResult(string error) : base(error) { }
	}
}
