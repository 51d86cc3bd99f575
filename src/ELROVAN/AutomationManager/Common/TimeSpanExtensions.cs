/*
 * Renders a TimeSpan as words, such as "1 day 2 hours 5 seconds", skipping any part that is zero.
 */
using System;
using System.Text;

namespace ELROVAN.AutomationManager.Common
{
  public static class TimeSpanExtensions
  {
    public static string HumanFormat(this TimeSpan span)
    {
      if (span == TimeSpan.Zero) return "0 minutes";
      // A negative span is formatted by its absolute value with a leading minus sign.
      if (span < TimeSpan.Zero) return "-" + span.Duration().HumanFormat();

      var sb = new StringBuilder();
      if (span.Days > 0)
        sb.AppendFormat(" {0} day{1}", span.Days, span.Days > 1 ? "s" : String.Empty);
      if (span.Hours > 0)
        sb.AppendFormat(" {0} hour{1}", span.Hours, span.Hours > 1 ? "s" : String.Empty);
      if (span.Minutes > 0)
        sb.AppendFormat(" {0} minute{1}", span.Minutes, span.Minutes > 1 ? "s" : String.Empty);
      if (span.Seconds > 0)
        sb.AppendFormat(" {0} second{1}", span.Seconds, span.Seconds > 1 ? "s" : String.Empty);
      var result = sb.ToString().TrimStart();
      // Spans under one second, such as 500 ms, leave the builder empty and also read "0 minutes",
      // because milliseconds are ignored.
      return result.Length > 0 ? result : "0 minutes";
    }
  }
}
