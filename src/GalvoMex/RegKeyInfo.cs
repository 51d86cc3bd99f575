/*
 * Immutable pair of sub-key and value counts, set only by assembly-internal construction.
 */
namespace GalvoMex
{
	public class RegKeyInfo
	{
		public int SubKeyCount { get; private set; }

		public int ValueCount { get; private set; }

		internal RegKeyInfo(int subKeyCount, int valueCount)
		{
			SubKeyCount = subKeyCount;
			ValueCount = valueCount;
		}
	}
}
