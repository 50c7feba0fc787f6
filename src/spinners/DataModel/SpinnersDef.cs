/*
 * Parses a spinner config dictionary into named spinner definitions. Slices and spin cost curves
 * are parsed first into keyed dictionaries, and each spinner is then built with both passed in, so
 * this order has to be kept.
 */
using System.Collections.Generic;

namespace Kitty.DataModel.Definitions.Spinners
{
    public class SpinnersDef
    {
        /// <summary>
        /// The slices path.
        /// </summary>
        public const string SLICES_PATH = "sl";

        /// <summary>
        /// The spin cost curves path.
        /// </summary>
        public const string SPIN_COST_CURVES_PATH = "scc";

        /// <summary>
        /// The spinners path.
        /// </summary>
        public const string SPINNERS_PATH = "sp";

        #region public methods
        public SpinnersDef(IDictionary<string, object> data)
        {
            // With null data nothing is parsed and Spinners stays null rather than empty.
            if (data != null)
            {
                // Each slices entry becomes a list of SliceDef. An element that is not a
                // dictionary is passed as null and yields a slice with a null loot table id,
                // weight 0 and IsSpecial false.
                var slices = Core.GSUtils.OptDictionary<IList<ISliceConfig>>(
                    data,
                    SLICES_PATH, 
                    x => Core.GSUtils.ToArray<ISliceConfig>(x, 
                        y => new SliceDef(y as IDictionary<string, object>)),
                        new Dictionary<string, IList<ISliceConfig>>()
                    );

                var spinCostCurves = Core.GSUtils.OptDictionary<ISpinCostCurveConfig>(
                    data,
                    SPIN_COST_CURVES_PATH, 
                    x => new SpinCostCurveDef(x as IDictionary<string, object>),
                    new Dictionary<string, ISpinCostCurveConfig>()
                    );

                this.Spinners = Core.GSUtils.OptDictionary<ISpinnerConfig>(
                    data,
                    SPINNERS_PATH, 
                    x => new SpinnerDef(x as IDictionary<string, object>, slices, spinCostCurves),
                    new Dictionary<string, ISpinnerConfig>()
                    );
            }
        }
        #endregion

        #region public properties
        public IDictionary<string, ISpinnerConfig> Spinners { get; private set; }
        #endregion
    }
}
