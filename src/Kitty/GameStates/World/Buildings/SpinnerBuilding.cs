using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.DataModel.Definitions.Spinners;
using Kitty.GameStates.World.Buildings.Spinner;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The prize wheel. Its slices come from the spinner config ("spinners" config, spinner SpinnerId); each spin costs
	/// premium currency along the config's spin cost curve, lands on one of the slices not yet won (by weight) and
	/// gives that slice's loot. The wheel starts afresh once the config's reset interval has passed since the first
	/// spin (on the game's clock, ServerTimestampManager), or, when every slice has been won, for the config's reset
	/// premium cost. Its state (spins, won slices, reset time) is kept in the building's state.
	/// </summary>
	public class SpinnerBuilding : BaseBuilding
	{
		public const string SPINNERS_CONFIG_PATH = "spinners";
		public const string SPINS_KEY = "spins";
		public const string CLAIMED_KEY = "claimed";
		public const string RESET_TS_KEY = "resetts";

		[SerializeField]
		private string spinnerId = "pier";

		private SpinnerWheelView wheelView;
		private ISpinnerConfig config;
		private bool spinning;

		public string SpinnerId
		{
			get { return spinnerId; }
		}

		public ISpinnerConfig Config
		{
			get { return config; }
		}

		public bool IsSpinning
		{
			get { return spinning; }
		}

		/// <summary>
		/// Spins made since the wheel last started afresh.
		/// </summary>
		public int Spins
		{
			get { return Data.Opt<int>(Model.State, SPINS_KEY, 0); }
			private set { Data.Set(Model.State, SPINS_KEY, value); }
		}

		/// <summary>
		/// The premium currency the next spin costs.
		/// </summary>
		public int NextSpinCost
		{
			get { return config != null && config.SpinCostCurve != null ? config.SpinCostCurve.GetCost(Spins) : 0; }
		}

		public bool CanSpin
		{
			get { return config != null && config.Enabled && !spinning && UnclaimedSlices().Any(); }
		}

		/// <summary>
		/// Every slice has been won: the wheel waits for its reset interval, or a reset for premium currency.
		/// </summary>
		public bool CanResetForPremium
		{
			get { return config != null && config.Enabled && !spinning && config.Slices != null && config.Slices.Count > 0 && !UnclaimedSlices().Any(); }
		}

		/// <summary>
		/// The premium currency a reset of the wheel costs (config "rpc").
		/// </summary>
		public int ResetPremiumCost
		{
			get { return config != null ? config.ResetPremiumCost : 0; }
		}

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			SpinnersDef spinnersDef = new SpinnersDef(Data.Opt<IDictionary<string, object>>(KittyDataManager.Config, SPINNERS_CONFIG_PATH, new Dictionary<string, object>()));
			spinnersDef.Spinners.TryGetValue(spinnerId, out config);

			wheelView = GetComponentInChildren<SpinnerWheelView>(true);
			TryReset();
			RefreshWheel();
		}

		public override void Dispose()
		{
			if (wheelView != null)
			{
				wheelView.CleanUp();
			}

			base.Dispose();
		}

		/// <summary>
		/// Spins the wheel: pays the spin, picks a slice not yet won and, once the wheel has stopped on it, calls back
		/// with the slice's loot (not yet claimed). Returns false when the wheel cannot spin.
		/// </summary>
		public bool Spin(Action<LootContainerModel> onComplete)
		{
			TryReset();
			if (!CanSpin)
			{
				return false;
			}

			List<int> unclaimed = UnclaimedSlices().ToList();
			int sliceIndex = PickSlice(unclaimed);
			ISliceConfig slice = config.Slices[sliceIndex];

			int cost = NextSpinCost;
			if (cost > 0)
			{
				PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
			}

			if (Spins == 0 && config.ResetInterval > TimeSpan.Zero)
			{
				Data.Set(Model.State, RESET_TS_KEY, ServerTimestampManager.NowTimestampMS + (long)config.ResetInterval.TotalMilliseconds);
			}

			Spins = Spins + 1;
			List<object> claimed = ClaimedSlices().Select(i => (object)i).ToList();
			claimed.Add(sliceIndex);
			Data.Set(Model.State, CLAIMED_KEY, claimed);

			LootContainerModel loot = GetSliceLoot(slice);
			spinning = true;

			Action finish = () =>
			{
				spinning = false;
				RefreshWheel();
				if (onComplete != null)
				{
					onComplete(loot);
				}
			};

			if (wheelView != null && wheelView.NumSlots > 0)
			{
				wheelView.SpinTo(sliceIndex % wheelView.NumSlots, finish);
			}
			else
			{
				finish();
			}

			return true;
		}

		/// <summary>
		/// Pays the reset premium cost and starts the wheel afresh. Returns false when every slice has not been won yet.
		/// </summary>
		public bool ResetForPremium()
		{
			if (!CanResetForPremium)
			{
				return false;
			}

			int cost = ResetPremiumCost;
			if (cost > 0)
			{
				PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
			}
			Reset();
			return true;
		}

		private LootContainerModel GetSliceLoot(ISliceConfig slice)
		{
			string lootTableId = !string.IsNullOrEmpty(slice.LootTableId) ? slice.LootTableId : config.FallbackLootTableId;
			LootContainerModel loot = string.IsNullOrEmpty(lootTableId) ? null : LootManager.GetLoot(lootTableId);
			if (loot == null || loot.Count == 0)
			{
				loot = new LootContainerModel();
				loot.AddLoot(new LootModel(config.FallbackItem, 1));
			}

			return loot;
		}

		private int PickSlice(List<int> candidates)
		{
			float total = candidates.Sum(i => Math.Max(0f, config.Slices[i].Weight));
			if (total <= 0f)
			{
				return candidates[UnityEngine.Random.Range(0, candidates.Count)];
			}

			float roll = UnityEngine.Random.value * total;
			foreach (int index in candidates)
			{
				roll -= Math.Max(0f, config.Slices[index].Weight);
				if (roll <= 0f)
				{
					return index;
				}
			}

			return candidates[candidates.Count - 1];
		}

		private IEnumerable<int> ClaimedSlices()
		{
			IList<object> claimed = Data.Opt<IList<object>>(Model.State, CLAIMED_KEY, null);
			return claimed == null ? Enumerable.Empty<int>() : claimed.Select(Convert.ToInt32);
		}

		private IEnumerable<int> UnclaimedSlices()
		{
			if (config == null || config.Slices == null)
			{
				return Enumerable.Empty<int>();
			}

			HashSet<int> claimed = new HashSet<int>(ClaimedSlices());
			return Enumerable.Range(0, config.Slices.Count).Where(i => !claimed.Contains(i));
		}

		/// <summary>
		/// Starts the wheel afresh when its reset interval has passed.
		/// </summary>
		public void TryReset()
		{
			if (config == null || spinning)
			{
				return;
			}

			long resetTs = Data.Opt<long>(Model.State, RESET_TS_KEY, 0L);
			if (resetTs > 0 && ServerTimestampManager.NowTimestampMS >= resetTs)
			{
				Reset();
			}
		}

		private void Reset()
		{
			Data.Del(Model.State, SPINS_KEY);
			Data.Del(Model.State, CLAIMED_KEY);
			Data.Del(Model.State, RESET_TS_KEY);
			RefreshWheel();
		}

		private void RefreshWheel()
		{
			if (wheelView == null || config == null || config.Slices == null)
			{
				return;
			}

			HashSet<int> claimed = new HashSet<int>(ClaimedSlices());
			for (int i = 0; i < config.Slices.Count && i < wheelView.NumSlots; i++)
			{
				LootContainerModel preview = string.IsNullOrEmpty(config.Slices[i].LootTableId) ? null : LootManager.GetLoot(config.Slices[i].LootTableId);
				LootModel first = preview != null ? preview.FirstOrDefault() : null;
				wheelView.SetSlotIcon(i, first != null ? ItemManager.GetIconAssetKey(first.ItemId) : null);
				wheelView.SetSlotClaimed(i, claimed.Contains(i));
			}

			wheelView.SpinAvailable = config.Enabled && UnclaimedSlices().Any() &&
				PlayerModel.Instance.CurrencyBalance("premium") >= NextSpinCost;
		}
	}
}
