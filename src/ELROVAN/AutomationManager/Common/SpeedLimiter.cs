/*
 * Throttles a sender by splitting time into segments, each with a byte budget. The caller reports
 * every block it sends to Throttle, which sleeps out the rest of the segment once the budget is
 * spent. The constructor derives the segment from speed, block size and segment length, with -1
 * meaning no limit, and DetermineMaxSpeed merges two configured speeds into the one to pass in.
 */
using System;
using System.Diagnostics;
using System.Threading;
using GalvoMex;

namespace ELROVAN.AutomationManager.Common
{
  public class SpeedLimiter
  {
    private Segment Segment { get; set; }
    public long BytesSend { get; set; }
    public long SegmentStart { get; set; }
    private readonly Stopwatch _timer = new Stopwatch();

    public bool Enabled
    {
      get { return Segment != null; }
    }

    static SpeedLimiter()
    {
      ELROVANDiagnostics.AddCategoryAssociation(typeof(SpeedLimiter), "Transfer");
    }

    public SpeedLimiter(int speed, int blockSize, int segmentLength)
    {
      // A speed of -1 leaves Segment null, which makes Enabled false and Throttle a no-op; a
      // segment length of zero or less becomes 100.
      Segment = speed != -1 ? CalculateSegment(speed, blockSize, segmentLength <= 0 ? 100 : segmentLength) : null;
      _timer.Start();
      BytesSend = 0;
      SegmentStart = _timer.ElapsedMilliseconds;
    }

    private static Segment CalculateSegment(int speed, int blockSize, int segmentLength)
    {
      Segment timeSegment = null;
      int currentSleepSize = 0; 
      var currentSpeed = speed;
      if (currentSpeed != -1)
      {
        var minimumAmount = (int)Math.Round((double)blockSize / speed * 1000); // amount of time to send one block
        // The segment is stretched to at least the time one block takes to send; for example,
        // speed 1024, block 512 and length 100 give 500 ms, two segments per second and 512 per
        // segment.
        segmentLength = Math.Max(segmentLength, minimumAmount);
        var segmentsPerSecond = 1000d / segmentLength;       // how many segments per second
        currentSleepSize = (int) Math.Round(currentSpeed / segmentsPerSecond);
        timeSegment = new Segment(segmentLength, currentSleepSize);
        ELROVANDiagnostics.TraceDebug("Send speed limitation segment length {0} milisecond/ sleep time {1} milisecond", segmentLength, currentSleepSize);
      }

      return timeSegment;
    }

    /// <summary>
    /// Counts the bytes just sent; once a segment's share of bytes is sent, sleeps for the rest of the segment.
    /// </summary>
    /// <param name="bytes">The number of bytes sent.</param>
    public void Throttle(int bytes)
    {
      if (Segment == null)
      {
        return;
      }

      var elapsed = _timer.ElapsedMilliseconds - SegmentStart;
      if (elapsed >= Segment.Lenght)
      {
        // A new segment begins.
        BytesSend = 0;
        SegmentStart = _timer.ElapsedMilliseconds;
        elapsed = 0;
      }

      BytesSend += bytes;
      if (BytesSend >= Segment.TotalBytes)
      {
        if (elapsed < Segment.Lenght)
        {
          Thread.Sleep((int)(Segment.Lenght - elapsed));
        }

        // Whatever was sent beyond the budget carries into the next segment, which starts after
        // the sleep.
        BytesSend -= Segment.TotalBytes;
        SegmentStart = _timer.ElapsedMilliseconds;
      }
    }

    public static int DetermineMaxSpeed(int agentSpeed, int dispatcherSpeed)
    {
      // Zero means the default 524288 and -1 means no limit on that side; the smaller limit wins,
      // and any result other than -1 is clamped to 1024..10485760, so agent 500 with dispatcher -1
      // gives 1024.
      agentSpeed = agentSpeed != 0 ? agentSpeed : 524288;
      dispatcherSpeed = dispatcherSpeed != 0 ? dispatcherSpeed : 524288;
      ELROVANDiagnostics.TraceDebug("DetermineMaxSpeed: Agent Speed[{0}] Dispatcher Speed[{1}]", agentSpeed, dispatcherSpeed);

      var maxSpeed = 0;
      if (agentSpeed.Equals(-1))
      {
        maxSpeed = dispatcherSpeed;
      }
      else if (dispatcherSpeed.Equals(-1))
      {
        maxSpeed = agentSpeed;
      }
      else
      {
        maxSpeed = agentSpeed > dispatcherSpeed ? dispatcherSpeed : agentSpeed;
      }

      if (maxSpeed.Equals(-1))
      {
        ELROVANDiagnostics.TraceDebug("DetermineMaxSpeed: no speed limit");
      }
      else
      {
        maxSpeed = Math.Min(Math.Max(maxSpeed, 1024), 10485760);
        ELROVANDiagnostics.TraceDebug("DetermineMaxSpeed: MaxSpeed [{0}]", maxSpeed);
      }
      return maxSpeed;
    }
  }
}
