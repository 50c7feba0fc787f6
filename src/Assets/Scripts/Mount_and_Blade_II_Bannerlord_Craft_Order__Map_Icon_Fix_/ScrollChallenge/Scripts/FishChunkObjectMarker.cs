using System;
using Core;
using Kitty.DataModel.Fishing;
using Kitty.Managers;
using Kitty.UI.State;
using Kitty.UI.Tooltips;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// Marker over a fish catchable showing fish type, great-catch state and a tooltip.
	/// </summary>
	public class FishChunkObjectMarker : ChunkObjectMarker
	{
		private const string STATE_1_1_FISH = "1:1fish";
		private const string STATE_1_MANYBONUS = "1:manybonus";
		private const string STATE_1_MANYFISH = "1:manyfish";
		private const string STATE_ON = "On";
		private const string STATE_OFF = "Off";
		private const string ANIMATION_INTRO = "UI_Anim_FishMarker_Intro";
		private const string ANIMATION_OUTRO = "UI_Anim_FishMarker_Outro";
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<FishChunkObjectMarker>();

		[SerializeField] private UIStateController fishTypeSC;
		[SerializeField] private UIStateController greatCatchSC;
		[SerializeField] private TooltipReceiver tooltipReceiver;
		[SerializeField] private Animation markerAnimation;
		[SerializeField] private AnimatorProxy markerAnimatorProxy;
		[SerializeField] private Animation greatCatchAnimation;

		private FishItemDef fishItemDef;

		public FishChunkObjectMarker()
		{
			// The icon is set in Init from the fish, not by the base class.
			handleSetIcon = false;
		}

		public override void Init(Transform target, Camera gameCamera, CatchableVO catchableVO)
		{
			base.Init(target, gameCamera, catchableVO);

			fishItemDef = ItemManager.GetItemDef<FishItemDef>(catchableVO.ItemId);

			// For a non-fish item only this component is destroyed, not its GameObject. No state
			// is set and no tooltip handler is added.
			if (fishItemDef == null)
			{
				logger.Error("Item Id {0} is not of type FishItemDef", catchableVO.ItemId);
				Destroy(this);
				return;
			}

			fishTypeSC.ChangeState(GetFishTypeState(fishItemDef));

			// Wildcard fish keep their existing icon texture.
			if (!fishItemDef.Wildcard)
			{
				string characteristicIcon = FishingManager.GetCharacterIconAssociatedWithFish(catchableVO.ItemId);
				Icon.TextureAssetId = characteristicIcon;
			}

			SetGreatCatchState(catchableVO.GreatCatch);

			if (tooltipReceiver != null)
			{
				tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
			}
		}

		public override void PlayAnimIntro()
		{
			// Activated first because the outro callback deactivates the object.
			gameObject.SetActive(true);

			markerAnimation.Play(ANIMATION_INTRO);
		}

		public override void PlayAnimOutro(Action onComplete = null)
		{
			// Lets be fancy.  In most cases, you'd use markerAnimation.isPlaying to see if "Intro" was still playing,
			// and then you wouldn't play this "Outro" animation at all.  But we're trying to be smooth, so we can
			// play the Outro over top the Intro.  Mix it together for a funky transition.  Better solution
			// would be a blend tree if we cared this much, but we don't.
			markerAnimatorProxy.ClearAllEvents();
			// Cleared first so a repeated outro cannot stack handlers and run an earlier
			// onComplete again.
			markerAnimatorProxy.AnimationComplete += animation =>
			{
				gameObject.SetActive(false);

				if (onComplete != null)
				{
					onComplete();
				}
			};
			markerAnimation.Play(ANIMATION_OUTRO);
		}

		public override void OnCaught()
		{
			// There's a chance that OnCatchableCaught arrives before we have a chance to set our great catch state,
			// if the player taps on the chunk before our marker has come onscreen.  If that happens, set the state
			// right before we play our Caught animation.
			if (CatchableVO.GreatCatch && greatCatchSC.CurrentStateName == STATE_OFF)
			{
				SetGreatCatchState(CatchableVO.GreatCatch);
			}

			base.OnCaught();
		}

		private string GetFishTypeState(FishItemDef fishItemDef)
		{
			// A wildcard shows "manybonus" only when its FeedingValue equals the highest among
			// wildcard fish. If no wildcard has a positive value, bestFeedBonus stays 0 and a
			// wildcard with value 0 still counts as best.
			if (fishItemDef.Wildcard)
			{
				// find the best bonus fish, show either "manybonus" or "manyfish"
				int bestFeedBonus = 0;
				var fishItemDefs = ItemManager.GetItemDefs<FishItemDef>();

				foreach (var item in fishItemDefs)
				{
					if (item.Wildcard && item.FeedingValue > bestFeedBonus)
					{
						bestFeedBonus = item.FeedingValue;
					}
				}

				if (fishItemDef.FeedingValue == bestFeedBonus)
				{
					return STATE_1_MANYBONUS;
				}

				return STATE_1_MANYFISH;
			}
			else
			{
				return STATE_1_1_FISH;
			}
		}

		private void SetGreatCatchState(bool isGreatCatch)
		{
			greatCatchSC.ChangeState(isGreatCatch ? STATE_ON : STATE_OFF);
		}

		private void OnShowTooltip(GameObject tooltipTarget)
		{
			if (tooltipReceiver == null)
			{
				return;
			}

			TooltipManager.TooltipShowSide showSide;
			Vector3 position = transform.position;
			showSide = GetTooltipShowSideFromUICameraX(position.x);
			
			PropertyContainer propertyContainer = new PropertyContainer();
			propertyContainer.Add("header_loc_id", LocalizationUtils.Get(fishItemDef.DisplayNameId));
			propertyContainer.Add("body_loc_id", fishItemDef.Description);

			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, showSide, tooltipTarget.transform, propertyContainer);
		}

		/// <summary>
		/// Markers right of the UI camera's horizontal centre get a LEFT tooltip. All others,
		/// including the exact centre, get RIGHT. Corner 0 is bottom-left and corner 2 is
		/// top-right.
		/// </summary>
		private TooltipManager.TooltipShowSide GetTooltipShowSideFromUICameraX(float xPos)
		{
			TooltipManager.TooltipShowSide showSide = TooltipManager.TooltipShowSide.RIGHT;
			Vector3[] uiCamWorldCorners = NGUITools.GetWorldCorners(UICamera.mainCamera);
			Vector3 bottomLeftPos = uiCamWorldCorners[0];
			Vector3 topRightPos = uiCamWorldCorners[2];
			float camWidth = topRightPos.x - bottomLeftPos.x;

			if (xPos > bottomLeftPos.x + camWidth * 0.5f)
			{
				showSide = TooltipManager.TooltipShowSide.LEFT;
			}

			return showSide;
		}
	}
}
