using System.Collections.Generic;
using gs.data;

namespace Kitty.DataModel.Definitions.Spinners
{
    /// <summary>
    /// Spin cost curve definition. Uses an additive linear equation to determine current spin cost.
    /// </summary>
    public class SpinCostCurveDef : ISpinCostCurveConfig
    {
        /// <summary>
        /// The additive spin cost base path.
        /// </summary>
        public const string ADDITIONAL_SPIN_COST_BASE_PATH = "ascb";

        /// <summary>
        /// The additive spin cost slope path.
        /// </summary>
        public const string ADDITIONAL_SPIN_COST_SLOPE_PATH = "ascs";


        /// <summary>
        /// Null data leaves base and slope at 0, so GetCost always returns 0.
        /// </summary>
        public SpinCostCurveDef(IDictionary<string, object> data)
        {
            if (data != null)
            {
                this.AdditionalSpinCostBase = data.Opt<int>(ADDITIONAL_SPIN_COST_BASE_PATH, 0);
                this.AdditionalSpinCostSlope = data.Opt<float>(ADDITIONAL_SPIN_COST_SLOPE_PATH, 0f);
            }
        }

        #region ISpinCostCurveConfig implementation
        /// <summary>
        /// Gets the additional spin cost base.
        /// </summary>
        /// <value>The additional spin cost base.</value>
        public int AdditionalSpinCostBase { get; private set; }

        /// <summary>
        /// Gets the additional spin cost slope.
        /// </summary>
        /// <value>The additional spin cost slope.</value>
        public float AdditionalSpinCostSlope { get; private set; }

        /// <summary>
        /// Method that calculates the cost for a given spin index.
        /// </summary>
        /// <returns>The cost.</returns>
        /// <param name="spinIdx">Spin index.</param>
        public int GetCost(int spinIdx)
        {
            // The slope term is truncated toward zero before adding. Base 10, slope 2.5 and spin 3
            // give 10 + (int)7.5 = 17. A slope of -2.5 gives 10 + (int)-7.5 = 3.
            return this.AdditionalSpinCostBase + (int)(this.AdditionalSpinCostSlope * spinIdx);
        }
        #endregion
    }
}
