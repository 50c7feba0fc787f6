using System;
using gs.data;

namespace Kitty.DataModel.Definitions.Loot.WeightsModifiers
{
	/// <summary>
	/// Defines a linear weighting curve.
	/// </summary>
	public class LinearWeightCurveDef : ILootWeightCurveDef
	{
		private const string ROLLOFF_START_PERCENT_PATH = "s";
		private const string ROLLOFF_END_PERCENT_PATH = "e";

		/// <summary>
		/// Constructs a new linear weight curve def from data.
		/// </summary>
		/// <param name="data">Data.</param>
		public LinearWeightCurveDef(object data)
		{
			// Data is kept unparsed, and both percents are read again on each Evaluate.
			this.data = data;
		}

		/// <summary>
		/// The rolloff start percentage.
		/// </summary>
		public float RolloffStartPercent
		{
			get
			{
				// Both percents default to 0 when absent.
				return Data.Opt(data, ROLLOFF_START_PERCENT_PATH, 0f);
			}
		}

		/// <summary>
		/// The rolloff end percentage.
		/// </summary>
		public float RolloffEndPercent
		{
			get
			{
				return Data.Opt(data, ROLLOFF_END_PERCENT_PATH, 0f);
			}
		}

		/// <summary>
		/// Evaluate the weight curve with the given inventory count and ask count.
		/// </summary>
		/// <param name="inventoryCount">Inventory count.</param>
		/// <param name="askCount">Ask count.</param>
		/// <returns>The linear weight value, ranged 0 to 1, for the inventory count and ask count.</returns>
		/// <remarks>
		/// If inventoryCount less than start percent * ask then award weight is 1.
		/// If inventoryCount more than end percent * ask then award weight is 0.
		/// Otherwise milestone is partially achieved and award weight is scaled accordingly.
		/// </remarks>
		public float Evaluate(long inventoryCount, long askCount)
		{
			// Percents run from 0 to 100. Example: ask 200, start 50 and end 100 give thresholds
			// of 100 and 200. Inventory 150 then gives 0.5, inventory up to 100 gives 1, and 200
			// or more gives 0.
			var startThreshold = askCount * (RolloffStartPercent / 100f);
			var endThreshold = askCount * (RolloffEndPercent / 100f);
			// When end is at or below start the curve becomes a step, 1 below the end threshold
			// and 0 otherwise. This also avoids dividing by zero.
			if (endThreshold - startThreshold < float.Epsilon)
			{
				return inventoryCount < endThreshold ? 1f : 0f;
			}

			return Math.Min(1f, Math.Max(0f, (endThreshold - inventoryCount) / (endThreshold - startThreshold)));
		}

		/// <summary>
		/// The unparsed data this linear weight curve is defined by.
		/// </summary>
		private readonly object data;
	}
}
