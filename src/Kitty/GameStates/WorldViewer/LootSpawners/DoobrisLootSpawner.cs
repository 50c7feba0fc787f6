using System.Collections.Generic;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.GameStates.World.Doobers;
using Kitty.GameStates.WorldViewer.UI;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.GameStates.WorldViewer.LootSpawners
{
	/// <summary>
	/// Gives loot the way cleared debris does: the loot is first stored as pending inventory, then spawned as doobers
	/// that shoot out around a point of the world. Tapping a doober (or waiting) sends it to its receiver in the HUD;
	/// its pending item is applied when it arrives.
	/// </summary>
	public class DoobrisLootSpawner
	{
		public const string PENDING_ITEM_KEY = "pendingitem";
		public const string ITEM_QUANTITY_KEY = "itemquantity";
		public const string COLLECT_ACTION = "Collect";
		public const float DOOBER_DISTANCE = 1.5f;
		public const float AUTO_COLLECT_TIME = 3f;

		private class PendingLoot
		{
			public LootModel Loot;
			public string PendingId;
		}

		private readonly List<PendingLoot> pending = new List<PendingLoot>();

		/// <summary>
		/// Stores the loot as pending inventory (category and src say where it came from).
		/// </summary>
		public void StorePendingLoot(LootContainerModel loot, string category, string src)
		{
			if (loot == null)
			{
				return;
			}

			foreach (LootModel item in loot)
			{
				string pendingId = InventoryManager.AddToPending(item.ItemId, item.Count, category, COLLECT_ACTION, src);
				pending.Add(new PendingLoot { Loot = item, PendingId = pendingId });
			}
		}

		/// <summary>
		/// Shoots a doober for each stored item out around the world position.
		/// </summary>
		public void Spawn(Vector3 worldPosition)
		{
			foreach (PendingLoot item in pending)
			{
				SpawnDoober(item, worldPosition + Random.onUnitSphere * DOOBER_DISTANCE);
			}

			pending.Clear();
		}

		private static void SpawnDoober(PendingLoot item, Vector3 worldPosition)
		{
			Dictionary<string, object> data = (Dictionary<string, object>)Data.Obj(
				PENDING_ITEM_KEY, item.PendingId,
				ITEM_QUANTITY_KEY, item.Loot.Count);

			Doober doober = DooberManager.Instance.CreateDoober(data, null);
			if (doober == null)
			{
				InventoryManager.RemoveAndApplyPending(item.PendingId);
				return;
			}

			doober.SetWorldPosition(worldPosition);
			doober.SetIcon(ItemManager.GetIconAssetKey(item.Loot.ItemId));
			doober.SetBackgroundActive(true);
			doober.SetColliderEnabled(true);
			doober.ScaleUp();
			doober.TweenWorldPosition(worldPosition, Doober.WorldTweenType.Shoot, false);
			doober.SetAutoClickTimer(AUTO_COLLECT_TIME);

			doober.ClickCallback += clicked =>
			{
				clicked.SetBackgroundActive(false);
				IDooberReceiver receiver = LootManager.GetLootDooberReceiver(item.Loot.ItemId);
				if (receiver == null)
				{
					InventoryManager.RemoveAndApplyPending(item.PendingId);
					clicked.FadeOut(true);
					return;
				}

				receiver.PrepareToReceiveDoober();
				Vector3 target = DooberManager.Instance.DooberParent.InverseTransformPoint(receiver.DooberDestination.position);
				clicked.TweenCompleteCallback += arrived =>
				{
					receiver.PlayHitReact();
					InventoryManager.RemoveAndApplyPending(item.PendingId);
				};

				clicked.SetTrailParticleActive(true);
				clicked.TweenPosition(target, true);
			};
		}
	}
}
