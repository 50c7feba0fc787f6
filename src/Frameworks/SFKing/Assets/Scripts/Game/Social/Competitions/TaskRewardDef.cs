/*
 * Reads a task reward from map data: a required type and an amount that defaults to 1. ToMap
 * writes the same keys back out.
 */
using System.Collections.Generic;
using Core;
using Core.JSON;
using gs.data;

namespace Kitty.Social.Competitions
{
	public class TaskRewardDef : IMappable
	{
		private const string TYPE_PATH = "type";
		private const string AMOUNT_PATH = "amount";
		
		private const int DEFAULT_AMOUNT = 1;
		
		public TaskRewardDef(object data)
		{
			if (data == null)
			{
				throw new System.ArgumentNullException("data");
			}

			if (Data.As(data) == null)
			{
				throw new System.ArgumentException("data is not a map", "data");
			}

			Type = Data.Get<string>(data, TYPE_PATH);
			// For example, data holding only a type gives an Amount of 1.
			Amount = Data.Opt(data, AMOUNT_PATH, DEFAULT_AMOUNT);
		}
		
		public string Type { get; private set; }
		public int Amount { get; private set; }
		
		#region IMappable properties

		/// <summary>
		/// Dirty belongs to IMappable and is not changed by any code in this class.
		/// </summary>
		public bool Dirty { get; set; }

		#endregion

		#region IMappable methods
		public IDictionary<string, object> ToMap()
		{
			Dictionary<string, object> data = Data.Obj();
			Data.Set(data, TYPE_PATH, Type);
			// Amount is written along with a check against DEFAULT_AMOUNT, the same default used
			// when parsing, so parsing and writing agree on the default.
			GSUtils.Set(data, AMOUNT_PATH, Amount, DEFAULT_AMOUNT.Equals);
			return data;
		}
		#endregion
	}
}
