namespace GalvoMex.Diagnostics.Performance
{
	/// <summary>
	/// This counter type is for use in scenarios where creating counters is impossible and there is no point in writing null-checks in every method.
	/// </summary>
	public class NullPerformanceCounter : IRESPerformanceCounter
	{
		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <returns></returns>
		public long Increment()
		{
			return 0;
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public long IncrementBy(long value)
		{
			return value;
		}

		/// <summary>
		/// Deos nothing.
		/// </summary>
		/// <returns></returns>
		public long Decrement()
		{
			return 0;
		}
	}
}
