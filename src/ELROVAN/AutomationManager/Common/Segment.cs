/*
 * Immutable pair of a length and a byte total, both set once at construction.
 */
namespace ELROVAN.AutomationManager.Common
{
    internal class Segment
    {
        public long TotalBytes { get; private set; }
        public int Lenght { get; private set; }

        internal Segment(int length, long bytes)
        {
            Lenght = length;
            TotalBytes = bytes;
        }
    }
}
