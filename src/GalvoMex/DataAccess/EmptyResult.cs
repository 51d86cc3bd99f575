namespace GalvoMex.DataAccess
{
	/// <summary>
	/// The start value of a data operation: successful, no records affected.
	/// </summary>
	public static class EmptyResult
	{
		public static Result Empty { get { return Result.Empty(); } }
	}
}
