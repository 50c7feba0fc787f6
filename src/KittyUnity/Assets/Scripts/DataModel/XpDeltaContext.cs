/*
 * Records one XP change as the XP totals and XP curve entries before and after it. DeltaValue and
 * DeltaLevel are computed from those values on each read. For example, 1200 to 1500 XP gives 300,
 * and entries for levels 4 and 5 give 1. Apply does nothing beyond raising Applied for listeners.
 */
namespace Kitty.DataModel
{
    using System;
    using JetBrains.Annotations;

    [UsedImplicitly]
    public class XpDeltaContext : IDeltaContext
    {
        #region Constructors

        public XpDeltaContext(
            long               oldXp,
            long               newXp,
            XPCurveDef.XPCurveEntry oldLevelCurve,
            XPCurveDef.XPCurveEntry newLevelCurve)
        {
            OldXp         = oldXp;
            NewXp         = newXp;
            OldLevelCurve = oldLevelCurve;
            NewLevelCurve = newLevelCurve;
        }

        #endregion // Constructors

        #region IDeltaContext implementation

        [UsedImplicitly]
        public event EventHandler Applied = delegate { };

        [UsedImplicitly]
        public long OldXp { get; private set; }

        [UsedImplicitly]
        public long NewXp { get; private set; }

        /// <inheritdoc />
        [UsedImplicitly]
        public long DeltaValue => NewXp - OldXp;

        [UsedImplicitly]
        public XPCurveDef.XPCurveEntry OldLevelCurve { get; private set; }

        [UsedImplicitly]
        public XPCurveDef.XPCurveEntry NewLevelCurve { get; private set; }

        /// <inheritdoc />
        [UsedImplicitly]
        public long DeltaLevel => NewLevelCurve.Level - OldLevelCurve.Level;

        /// <summary>
        /// Applied starts with an empty delegate, so Apply does not throw when no one has
        /// subscribed.
        /// </summary>
        public void Apply() => Applied(this, EventArgs.Empty);

        #endregion // IDeltaContext implementation
    }
}
