namespace GalvoMex.Diagnostics.Performance
{
    /// <summary>
    /// A writable performance counter.
    /// </summary>
    public interface IRESPerformanceCounter
    {
        long Increment();

        long IncrementBy(long value);

        long Decrement();
    }
}
