using System;
using System.Collections.Generic;
using gs.data;
using Kitty.Shindigs;
using Xunit;

namespace Kitty.Tests.Events
{
    // The shindigs config ("shindigs") as DefaultShindigsManager reads it: events under "e", each with its dates under
    // "t" in epoch seconds: "p" preparing from, "s" active from, "e" active until, "c" completing until.
    public class ShindigDateRangeTests
    {
        /// <summary>
        /// A fixed UTC time, so the epoch seconds don't depend on the machine's time zone.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2017, 12, 1, 0, 0, 0, DateTimeKind.Utc);

        private static long Seconds(DateTime time)
        {
            // Whole seconds since the epoch, as the "t" dates are stored. The cast drops any
            // fraction, and Start has none.
            return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        private static ShindigsDef.Entry Event(Dictionary<string, object> dates, bool enabled = true)
        {
            ShindigsDef def = new ShindigsDef(Data.Obj(
                "e", Data.Obj("christmas2017", Data.Obj("enabled", enabled, "a", "Christmas2017Controller", "t", dates))));
            return def.Entries["christmas2017"];
        }

        [Fact]
        public void AnEventGoesThroughItsPhasesAtItsDates()
        {
            ShindigsDef.Entry entry = Event(Data.Obj(
                "p", Seconds(Start.AddDays(-2)),
                "s", Seconds(Start),
                "e", Seconds(Start.AddDays(20)),
                "c", Seconds(Start.AddDays(23))));

            // Each phase begins exactly at its date and ends one second before the next. The "e"
            // date itself is already Completing, and the "c" date is Inactive.
            Assert.Equal(ShindigDateRange.Phase.Inactive, entry.GetPhase(Start.AddDays(-3)));
            Assert.Equal(ShindigDateRange.Phase.Preparing, entry.GetPhase(Start.AddDays(-2)));
            Assert.Equal(ShindigDateRange.Phase.Preparing, entry.GetPhase(Start.AddSeconds(-1)));
            Assert.Equal(ShindigDateRange.Phase.Active, entry.GetPhase(Start));
            Assert.Equal(ShindigDateRange.Phase.Active, entry.GetPhase(Start.AddDays(20).AddSeconds(-1)));
            Assert.Equal(ShindigDateRange.Phase.Completing, entry.GetPhase(Start.AddDays(20)));
            Assert.Equal(ShindigDateRange.Phase.Inactive, entry.GetPhase(Start.AddDays(23)));
        }

        [Fact]
        public void MissingOrBackwardDatesCollapseTheirPhases()
        {
            // no preparing or completing date: the event is active from its start to its end, and nothing else
            ShindigsDef.Entry plain = Event(Data.Obj("s", Seconds(Start), "e", Seconds(Start.AddDays(20))));
            Assert.Equal(ShindigDateRange.Phase.Inactive, plain.GetPhase(Start.AddSeconds(-1)));
            Assert.Equal(ShindigDateRange.Phase.Active, plain.GetPhase(Start));
            Assert.Equal(ShindigDateRange.Phase.Inactive, plain.GetPhase(Start.AddDays(20)));

            // an end before the start and a preparing date after it: never active, prepared from the start
            ShindigsDef.Entry backward = Event(Data.Obj(
                "p", Seconds(Start.AddDays(1)),
                "s", Seconds(Start),
                "e", Seconds(Start.AddDays(-5)),
                "c", Seconds(Start.AddDays(3))));
            // The preparing date comes after the start, so the second before the start is not
            // Preparing.
            Assert.Equal(ShindigDateRange.Phase.Inactive, backward.GetPhase(Start.AddSeconds(-1)));
            // With the end before the start, Completing runs from the start until "c", 3 days
            // later.
            Assert.Equal(ShindigDateRange.Phase.Completing, backward.GetPhase(Start));
            Assert.Equal(ShindigDateRange.Phase.Inactive, backward.GetPhase(Start.AddDays(3)));
        }

        [Fact]
        public void ADisabledEventIsNeverRunning()
        {
            ShindigsDef.Entry entry = Event(Data.Obj("s", Seconds(Start), "e", Seconds(Start.AddDays(20))), enabled: false);

            // The time lies inside the active dates, yet a disabled event stays Inactive.
            Assert.Equal(ShindigDateRange.Phase.Inactive, entry.GetPhase(Start.AddDays(1)));
        }
    }
}
