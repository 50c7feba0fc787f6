/*
 * Describes a shindig's four timestamps and classifies a time into a phase. The constructor clamps
 * the values so that prepare ≤ active start ≤ active end ≤ complete, and GetPhase checks them in
 * that order.
 */
using gs.data;
using System;

namespace Kitty.Shindigs
{
  public struct ShindigDateRange
  {
    public enum Phase
    {
      Inactive,
      Preparing,
      Active,
      Completing
    }

    public const string PREPARE_DATE_PATH = "p";
    public const string ACTIVE_START_DATE_PATH = "s";
    public const string ACTIVE_END_DATE_PATH = "e";
    public const string COMPLETE_DATE_PATH = "c";

    public DateTime PrepareDate { get; private set; }
    public DateTime ActiveStartDate { get; private set; }
    public DateTime ActiveEndDate { get; private set; }
    public DateTime CompleteDate { get; private set; }

    public ShindigDateRange(System.Collections.Generic.IDictionary<string, object> data) : this()
    {
      long prepareTime = 0;
      long activeStartTime = 0;
      long activeEndTime = 0;
      long completeTime = 0;

      if (data != null)
      {
        activeStartTime = data.Opt(ACTIVE_START_DATE_PATH, 0L);
        // An end that is missing or earlier than the start is raised to the start. A missing
        // prepare or complete time defaults to the nearest active bound, which leaves no preparing
        // or completing window.
        activeEndTime = Math.Max(data.Opt(ACTIVE_END_DATE_PATH, 0L), activeStartTime);

        prepareTime = Math.Min(data.Opt(PREPARE_DATE_PATH, activeStartTime), activeStartTime);
        completeTime = Math.Max(data.Opt(COMPLETE_DATE_PATH, activeEndTime), activeEndTime);
      }

      PrepareDate = Core.DateUtils.FromTimestamp(prepareTime);
      ActiveStartDate = Core.DateUtils.FromTimestamp(activeStartTime);
      ActiveEndDate = Core.DateUtils.FromTimestamp(activeEndTime);
      CompleteDate = Core.DateUtils.FromTimestamp(completeTime);
    }

    /// <summary>
    /// Ranges are half-open, so a time equal to ActiveStartDate is Active. With prepare 10, start
    /// 20, end 30 and complete 40, time 25 is Active, 35 is Completing and 40 is Inactive.
    /// </summary>
    public Phase GetPhase(DateTime time)
    {
      if (time < PrepareDate)
      {
        return Phase.Inactive;
      }
      else if (time < ActiveStartDate)
      {
        return Phase.Preparing;
      }
      else if (time < ActiveEndDate)
      {
        return Phase.Active;
      }
      else if (time < CompleteDate)
      {
        return Phase.Completing;
      }
      else
      {
        return Phase.Inactive;
      }
    }
  }
}
