using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;

namespace Kitty.DataModel.Definitions.Loot.WeightsModifiers
{
	/// <summary>
	/// A set of weight curve defs. Should always be accompanied by a whitelist when attempting to evaluate a given weight modifier set with a curve set.
	/// </summary>
	public class WeightCurveSetDef : ILootWeightCurveSetDef
	{
		public const string TYPE_PATH = "t";
		/// <summary>
		/// The fallback type is also the key of the only registered factory.
		/// </summary>
		public const string DEFAULT_TYPE = "linear";

		/// <summary>
		/// Supported weight curve types mapped to factory method.
		/// </summary>
		private static readonly IDictionary<string, Func<object, ILootWeightCurveDef>> CURVE_FACTORY_FUNCS =
			new Dictionary<string, Func<object, ILootWeightCurveDef>>
			{
				{DEFAULT_TYPE, data => new LinearWeightCurveDef(data)}
			};

		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<WeightCurveSetDef>();

		/// <summary>
		/// Constructs a new weight curve set from the data provided.
		/// </summary>
		/// <param name="data">Data.</param>
		public WeightCurveSetDef(IDictionary<string, object> data)
		{
		    if (data != null)
			{
				// Null data leaves Items null, not empty. Entries of an unknown type map to null,
				// so null-check each value.
				Items = data.ToDictionary(kvp => kvp.Key, kvp => CreateCurve(kvp.Value));
			}
		}

		/// <summary>
		/// The curves in this weight curve set mapped by id.
		/// </summary>
		public IDictionary<string, ILootWeightCurveDef> Items { get; private set; }

		/// <summary>
		/// Creates the curve.
		/// </summary>
		/// <returns>The curve, or null if the type is unknown.</returns>
		/// <param name="data">Data.</param>
		private ILootWeightCurveDef CreateCurve(object data)
		{
			// A missing type key is treated as linear.
			var type = Data.Opt(data, TYPE_PATH, DEFAULT_TYPE);
			Func<object, ILootWeightCurveDef> factory;
			if (CURVE_FACTORY_FUNCS.TryGetValue(type, out factory) && factory != null)
			{
				return factory(data);
			}

			logger.Warn("Skipping unknown loot curve type {0}", type);
			return null;
		}
	}
}
