/*
 * Opens a lockbox: Init rolls its loot table, adds each rolled item to the inventory right away
 * and lists it as an icon, then asks for the lockbox object, which OnLockboxCreated parents and
 * plays its enter animation on. The rewards are granted in Init, before the lockbox appears,
 * whether or not the player watches. Closing the menu runs onComplete once, and Dispose destroys
 * the lockbox and the icons.
 */
using System;
using System.Collections.Generic;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.UI;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// Opens a reward lockbox: the lockbox appears, its loot (rolled from its loot table) goes into the player's inventory
	/// (tracked with the given category, action and source) and is listed; closing the menu calls onComplete.
	/// </summary>
	public class LockboxRevealMenu : BaseMenu
	{
		public const string ASSET_ID = "LockboxRevealUI";

		[Header("UI Variables")]
		[SerializeField] private Transform lockboxContainer;
		[SerializeField] private TMPro.TextMeshPro titleLabel;
		[SerializeField] private UIGrid rewardGrid;
		[SerializeField] private Kitty.UI.Items.ItemIcon rewardTemplate;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<LockboxRevealMenu>();

		private Action onComplete;
		private Lockbox lockbox;
		private readonly List<LootModel> rewards = new List<LootModel>();
		private readonly List<Kitty.UI.Items.ItemIcon> rewardIcons = new List<Kitty.UI.Items.ItemIcon>();

		public IList<LootModel> Rewards
		{
			get { return rewards; }
		}

		public void Init(string lockboxId, Action onComplete, string trackingCategory, string trackingAction, string trackingSrc)
		{
			base.Init(OnClosed);
			this.onComplete = onComplete;
			if (rewardTemplate != null)
			{
				// The template stays hidden; only its clones are shown.
				rewardTemplate.gameObject.SetActive(false);
			}

			LockboxDef lockboxDef = LockboxManager.GetLockboxDef(lockboxId);
			if (lockboxDef == null)
			{
				logger.Error("Unknown lockbox {0}", lockboxId);
				// An unknown lockbox grants nothing and creates no lockbox, but closing still runs
				// onComplete because base.Init has already run.
				return;
			}
			if (titleLabel != null)
			{
				titleLabel.text = LocalizationUtils.Get(lockboxDef.DisplayNameId);
			}

			foreach (LootModel loot in LootManager.GetLoot(lockboxDef.LootTableId))
			{
				InventoryManager.AddLockboxInventoryItem(loot.ItemId, loot.Count, trackingCategory, trackingAction, trackingSrc).Apply();
				rewards.Add(loot);
				AddRewardIcon(loot);
			}
			if (rewardGrid != null)
			{
				rewardGrid.Reposition();
			}

			LockboxManager.CreateLockbox(lockboxDef, OnLockboxCreated);
		}

		public override void Dispose()
		{
			if (lockbox != null)
			{
				lockbox.Dispose();
				UnityEngine.Object.Destroy(lockbox.gameObject);
				lockbox = null;
			}
			foreach (Kitty.UI.Items.ItemIcon icon in rewardIcons)
			{
				if (icon != null)
				{
					icon.Dispose();
					UnityEngine.Object.Destroy(icon.gameObject);
				}
			}
			rewardIcons.Clear();
			rewards.Clear();
			onComplete = null;
			base.Dispose();
		}

		private void OnLockboxCreated(Lockbox created)
		{
			// The menu can be destroyed before the lockbox arrives; Unity's null check then holds,
			// and the new lockbox is disposed and destroyed here because the menu will not keep
			// it.
			if (this == null || gameObject == null)
			{
				created.Dispose();
				UnityEngine.Object.Destroy(created.gameObject);
				return;
			}
			lockbox = created;
			lockbox.transform.SetParent(lockboxContainer != null ? lockboxContainer : transform, false);
			if (lockbox.HasAnimation(Lockbox.ANIMATION_ID_ENTER))
			{
				lockbox.PlayAnimation(Lockbox.ANIMATION_ID_ENTER);
			}
		}

		private void AddRewardIcon(LootModel loot)
		{
			// Without a template or a grid the loot is still granted, only not listed.
			if (rewardTemplate == null || rewardGrid == null)
			{
				return;
			}
			Kitty.UI.Items.ItemIcon icon = UnityEngine.Object.Instantiate<GameObject>(rewardTemplate.gameObject).GetComponent<Kitty.UI.Items.ItemIcon>();
			icon.transform.SetParent(rewardGrid.transform, false);
			icon.gameObject.SetActive(true);
			icon.ItemId = loot.ItemId;
			icon.Quantity = loot.Count;
			rewardIcons.Add(icon);
		}

		private void OnClosed()
		{
			// onComplete is cleared before it is called, so a second close, or one after Dispose,
			// calls nothing.
			Action callback = onComplete;
			onComplete = null;
			if (callback != null)
			{
				callback();
			}
		}
	}
}
