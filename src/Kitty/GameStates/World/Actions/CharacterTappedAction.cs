/*
 * Handles a tap on a character. On entering, it reads the tapped character from state data, shows
 * a localized bark tooltip over the character's eyes, and makes the characters tied to the same
 * building interact. The action completes on any input event, or after the tooltip's auto-close
 * delay once the tooltip has finished hiding. Leaving cancels the pending auto-close call and
 * destroys the tooltip.
 */
using System.Collections.Generic;
using UnityEngine;
using Kitty.DataModel;
using Kitty.Services;
using Core;
using Core.AssetManager;
using Kitty.Characters;
using Kitty.Managers;
using Kitty.Utils;

namespace Kitty.GameStates.World.Actions
{
	public class CharacterTappedAction : BaseAction
	{
		private const float TOOLTIP_WORLD_OFFSET = .4f;
		private const string TOKENIZED_SUBTEXT_ID = "bark-tech-complete-more-quests-tokenized";

		private Character character;
		private BarkTechTooltip tooltip;

		public CharacterTappedAction()
			: base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			// State data must hold the character under "character" before entering, because
			// CreateTooltip and the associated-building lookup both read this field.
			this.character = stateData.Get<Character>("character");
			CreateTooltip();

			//
			// Interact with any other characters associated with this building
			// This will allow other characters to react when this one is tapped
			//
			List<CharacterDef> associatedCharactersDefs = CharacterManager.GetAssociatedCharactersDefsByBuildingId
			(
				this.character.CharacterDef.AssociatedBuildingId
			);

			for (int i = 0; i < associatedCharactersDefs.Count; i++)
			{
				CharacterDef characterDef = associatedCharactersDefs[i];
				Character associatedCharacter = CharacterManager.GetCharacter(characterDef.Id);
				// A def with no live character in the manager is skipped. Each one that is found
				// interacts, so the others react to this tap.
				if(associatedCharacter != null)
				{
					associatedCharacter.Interact(null);
				}
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			// Cancelling stops OnAutoComplete from firing after exit, which would call Complete on
			// an action already left.
			DelayedCallController.CancelCall(OnAutoComplete);

			if(this.tooltip != null)
			{
				this.tooltip.Dispose();
				Object.Destroy(this.tooltip.gameObject);
				// Clearing the field makes a later OnAutoComplete call Complete directly, and lets
				// CreateTooltip build a new tooltip.
				this.tooltip = null;
			}
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			// Every input event completes the action, whatever its type.
			Complete();
		}

		//
		// PRIVATES
		//
		private void CreateTooltip()
		{
			// This guard keeps a second call from stacking another tooltip and another auto-close
			// timer.
			if(this.tooltip != null)
			{
				return;
			}

			// The locked state selects which bark string the manager returns.
			bool characterIsLocked = !CharacterManager.IsCharacterUnlocked
			(
				this.character
			);

			string barkText = CharacterBarkManager.GetCharacterLocString
			(
				this.character,
				characterIsLocked
			);

			string characterDisplayName = LocalizationUtils.Get(this.character.CharacterDef.DisplayNameId);
			// The "{NAME}" token in the localized subtext is replaced by the character's display
			// name.
			string unlockNextQuestText = LocalizationUtils.Get
			(
				TOKENIZED_SUBTEXT_ID,
				new Dictionary<string, string>()
				{
					{ "{NAME}", characterDisplayName }
				}
			);

			this.tooltip = AssetManager.Instance.Instantiate<GameObject>("BarkTechToolTip").GetComponent<BarkTechTooltip>();
			this.tooltip.Init(barkText, unlockNextQuestText);
			this.tooltip.CachedTransform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);

			// This places the tooltip at the point where the character's eyes, seen through the
			// world camera, land in UI camera space.
			NGUIMath.OverlayPosition(
				this.tooltip.CachedTransform,
				character.EyesTransform.position,
				WorldCamera.ActiveInstance.Camera,
				KittyUICamera.ActiveInstance
			);

			Vector3 tooltipPosition = tooltip.CachedTransform.position;
			// The tooltip is raised 0.4 units above the eyes, and z is flattened to 0 in the
			// overlay.
			tooltipPosition.y += TOOLTIP_WORLD_OFFSET;
			tooltipPosition.z = 0;
			this.tooltip.CachedTransform.position = tooltipPosition;

			// The timer uses the tooltip's own delay. OnExit cancels it if the action ends first.
			DelayedCallController.DelayCall(tooltip.AutoCloseDelay, OnAutoComplete);
		}

		private void OnAutoComplete()
		{
			if(this.tooltip != null)
			{
				// Completion waits until the tooltip's hide finishes, so it can disappear before
				// the action ends.
				this.tooltip.callbacksToCallOnHidden += Complete;
				this.tooltip.Hide();
			}
			else
			{
				Complete();
			}
		}
	}
}
