/*
 * Shows a popup at a given position for one of four contexts: bucket fill progress, a reward
 * entry, league info or clan info. Each UpdateFor method picks a layout state, calls Show, then
 * fills the labels and stores any button callbacks. The public On*Pressed handlers invoke
 * whichever callback is stored. Hide clears all callbacks and deactivates the object once the
 * transition out finishes. While the tooltip is shown, Update closes it when the UI selection
 * moves somewhere outside it.
 */
using Core;
using Kitty.Social.Competitions;
using Kitty.UI;
using Kitty.UI.State;
using Kitty.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
	public class CompetitionTooltip : BaseSocialVH
	{
		public const string ASSET_ID = "SocialCompetitionToolTip";
		private const string LEAGUE_DESC_LOC = "clan-comp-league-desc";

		private const string WITH_BUTTON = "WithButton";
		private const string WITHOUT_BUTTON = "WithoutButton";

		private const string FILL_BUCKET = "FillBucket";
		private const string FILL_BUCKET_HELP = "HelpRequest";
		private const string FILL_BUCKET_HELP_FILL_BTN = "HelpRequestWithFillButton";
		private const string FILL_BUCKET_NO_BTN = "FillBucketWithoutButton";

		private const string CLAN_VIEW_BTN = "ClanWithButton";
		private const string CLAN_VIEW_NO_BTN = "ClanWithoutButton";

		[SerializeField] private MenuTransition				menuTransition;
		[SerializeField] private UIPanel					panel;
		[SerializeField] private UIStateController			stateController;
		[SerializeField] private TextMeshPro				headerLabel;
		[SerializeField] private TextMeshPro				bodyLabel;
		[SerializeField] private UIAsyncTexture				icon;
		[SerializeField] private VelvoVikUIButton			fillButton;
		[SerializeField] private VelvoVikUIButton			helpButton;

		/// <summary>
		/// Gate for Update, so selection checks run only between Show and Hide.
		/// </summary>
		private bool				active;

		private Action				onChosenPressed;
		private Action				onLoadPressed;
		private Action				onHelpPressed;
		private Action				onViewPressed;

		/// <summary>
		/// Selection at the moment Show ran, so the object that opened the tooltip does not close
		/// it straight away.
		/// </summary>
		private GameObject			currentSelection;

		private void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Show(Vector3 position)
		{
			RegisterPanels();

			active = true;
			transform.position = position;
			menuTransition.TransitionIn();

			currentSelection = UICamera.selectedObject;
		}

		public void Hide()
		{
			UnregisterPanels();

			active = false;
			// Deactivation waits for the transition callback so the out transition can play before
			// the object turns off.
			menuTransition.TransitionOut(() => { gameObject.SetActive(false); });

			// Clearing the callbacks makes the buttons do nothing once hidden.
			onChosenPressed = null;
			onLoadPressed = null;
			onHelpPressed = null;
			onViewPressed = null;
		}

		public void UpdateForBucketFill(string iconId, int numerator, int denominator, Vector3 position, bool canRequestHelp, Action onLoadPressed, Action onHelpPressed)
		{
			if(canRequestHelp)
			{
				// The button state depends on whether the bucket is full. For example, 3 of 5 with
				// help allowed gives HelpRequest, 5 of 5 gives HelpRequestWithFillButton, and
				// without help they give FillBucketWithoutButton and FillBucket.
				stateController.ChangeState((numerator < denominator) ? FILL_BUCKET_HELP : FILL_BUCKET_HELP_FILL_BTN);
			}
			else
			{
				stateController.ChangeState((numerator < denominator) ? FILL_BUCKET_NO_BTN : FILL_BUCKET);
			}

			Show(position);

			// Callbacks are stored after Show, which leaves them untouched.
			this.onLoadPressed = onLoadPressed;
			this.onHelpPressed = onHelpPressed;

			icon.SetTextureAssetId(iconId);
			headerLabel.text = LocalizationUtils.Get("n-of-m", numerator.ToString(), denominator.ToString());
			// The help button component is also disabled when help cannot be requested, not just
			// laid out by state.
			helpButton.enabled = canRequestHelp;
		}

		public void UpdateForRewards(RewardEntryVO entryVO, bool collectable, Vector3 position, Action onChosenPressed)
		{
			stateController.ChangeState(collectable ? WITH_BUTTON : WITHOUT_BUTTON);

			Show(position);

			this.onChosenPressed = onChosenPressed;

			headerLabel.text = LocalizationUtils.Get(entryVO.DisplayNameId);
			bodyLabel.text = LocalizationUtils.Get(entryVO.DescriptionId);
		}
		
		public void UpdateForLeagueInfo(LeagueDef leagueDef, Vector3 position)
		{
			// set info
			stateController.ChangeState(WITHOUT_BUTTON);

			Show(position);
			
			headerLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
			// {X} is filled with the league's task count and {Y} with its checkpoint count.
			bodyLabel.text = LocalizationUtils.Get(LEAGUE_DESC_LOC, new Dictionary<string, string>() { { "{X}", leagueDef.TaskCount.ToString() }, { "{Y}", leagueDef.CheckpointCount.ToString() } });
		}

		public void UpdateForClanInfo(string clanDisplayName, Vector3 position, bool isClientClan, Action onViewPressed)
		{
			// set info
			stateController.ChangeState(isClientClan ? CLAN_VIEW_NO_BTN : CLAN_VIEW_BTN);

			Show(position);
			
			headerLabel.text = clanDisplayName;

			this.onViewPressed = onViewPressed;
		}

		private void Update()
		{
			if(!active)
			{
				return;
			}

			// close the panel if the current selection is 
			// not a child of our common paren or identical
			if( UICamera.selectedObject != currentSelection &&
				(UICamera.selectedObject == null || transform != TransformUtils.FindCommonAncestor(UICamera.selectedObject.transform, transform)) )
			{
				// Closes when the selection has changed and either nothing is selected, or
				// FindCommonAncestor of the selection and this tooltip is not this transform.
				// Selecting the tooltip itself, one of its children or the original opener keeps
				// it open.
				OnClosePressed();
			}
		}

		public void OnClosePressed()
		{
			Hide();
		}

		public void OnChooseButtonPressed()
		{
			// Each handler ignores presses when the current context set no callback.
			if(onChosenPressed != null)	onChosenPressed();
		}

		public void OnLoadPressed()
		{
			if(onLoadPressed != null)	onLoadPressed();
		}

		public void OnHelpPressed()
		{
			if(onHelpPressed != null)	onHelpPressed();
		}

		public void OnViewPressed()
		{
			if(onViewPressed != null)	onViewPressed();
		}
	}
}
