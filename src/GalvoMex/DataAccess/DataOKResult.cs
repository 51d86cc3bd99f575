namespace GalvoMex.DataAccess
{
	/// <summary>
	/// A successful data operation with the number of records it affected.
	/// </summary>
	public class DataOKResult : OKResult
	{
		public DataOKResult(int recordsAffected = 0) : base(recordsAffected) { }

		public enum Types { NoData }

		public DataOKResult(Types type) : base(0) { }
	}
}
