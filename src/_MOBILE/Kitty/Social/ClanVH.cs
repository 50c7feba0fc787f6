/*
 * Hosts the clan social hub window, made of a short and a long scroll list, a join-clan insert, a
 * clan content view and a loading panel. The behaviour for each state is handed to an
 * IClanContentController. Show stores the callbacks, builds the controller through
 * ChangeContentController, registers the window and list UI panels and the back button, then plays
 * a transition. Hide undoes those registrations and calls onHide either at once or after the out
 * transition. Controllers get this object in InitContent and drive the lists through its public
 * helpers, and Update forwards each frame to them. Init must run before Show, since it creates the
 * content view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.AssetManager;
using Kitty.UI;

namespace Kitty.Social
{
	public class ClanVH : MonoBehaviour
	{
		public const string ASSET_ID = "ClanVH";
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ClanVH>();

		/// <summary>
		/// Selects which content controller is built; ClanInfo also swaps the transition animations
		/// and uses clanInfoScale.
		/// </summary>
		public enum ClanVHStates
		{
			Clan, ClanInfo
		}

		private const string ACTIVE = "Active";
		private const string INACTIVE = "Inactive";

		[Header("Tabs")]
		[SerializeField] private SocialHubTabCoordinator topTabCoordinator;

		[Header("List")]
		// long list
		[SerializeField] private GameObject longListContainer;
		[SerializeField] private UILayout longList;
		[SerializeField] private UIScrollView longListScrollView;

		// short list
		[SerializeField] private GameObject shortListContainer;
		[SerializeField] private UILayout shortList;
		[SerializeField] private UIScrollView shortListScrollView;

		[Header("Misc")]
		[SerializeField] private TMPro.TextMeshPro headerText;
		[SerializeField] private GameObject joinClanInsert;
		[SerializeField] private Transform clanContentTarget;

		[Header("Loading Panel")]
		[SerializeField] private GameObject loadingPanel;
		[SerializeField] private UIWidget alphaTweenTarget; // Assumes the target window uses only one widget.
		/// <summary>
		/// Seconds the loading panel stays transparent before its fade-in, which then lasts
		/// loadingPanelTweenInTime.
		/// </summary>
		[SerializeField] private float loadingPanelDelayTime;
		[SerializeField] private float loadingPanelTweenInTime;

		[Header("Transition")]
		[SerializeField] private MenuTransition menuTransition;
		[SerializeField] private Vector3 clanInfoScale;
		[SerializeField] private AnimationClip clanInfoInAnim;
		[SerializeField] private AnimationClip clanInfoOutAnim;

		/// <summary>
		/// Controller for the current state; ChangeContentController disposes and replaces it, and
		/// it is null until then or when the factory has no match.
		/// </summary>
		private IClanContentController contentController;
		private SocialHubTabContainer tabContainer;
		private ClanContentVH contentVH;
		private Core.PropertyContainer data;
		/// <summary>
		/// Invoked once the window finishes hiding; the next Show overwrites it.
		/// </summary>
		private System.Action onHide;
		private System.Action<string, Dictionary<string, object>> onVisit;
		/// <summary>
		/// Created on the first OpenClanPromotion and reused afterwards; Dispose disposes it.
		/// </summary>
		private ClanPromoteUI clanPromoteUI;

		#region properties

		public UILayout LongList
		{
			get { return longList; }
		}

		public UILayout ShortList
		{
			get { return shortList; }
		}

		public SocialHubTabContainer TabContainer
		{
			get { return tabContainer; }
		}

		public System.Action<string, Dictionary<string, object>> OnVisit
		{
			get { return onVisit; }
		}

		public ClanContentVH ClanContentVH
		{
			get { return contentVH; }
		}

		public PropertyContainer Data
		{
			get { return data; }
		}

		#endregion

		/// <summary>
		/// Hides immediately after setup, so the window starts inactive; onHide is still null here,
		/// so no callback runs.
		/// </summary>
		public void Init()
		{
			topTabCoordinator.Init();
			contentVH = AssetManager.Instance.Instantiate<GameObject>("ClanTabContents").GetComponent<ClanContentVH>();
			contentVH.transform.SetParent(clanContentTarget, false);
			contentVH.Init();
			Hide(true);
		}

		/// <summary>
		/// Removes the same registrations Hide does, then disposes the controller, the promotion UI
		/// and the content view, nulling each so a second call does not dispose them again.
		/// </summary>
		public void Dispose()
		{
			InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

			Kitty.Managers.PanelManager.RemovePanel(longListScrollView.GetComponent<UIPanel>());
			Kitty.Managers.PanelManager.RemovePanel(shortListScrollView.GetComponent<UIPanel>());
			Kitty.Managers.PanelManager.RemovePanel(GetComponent<UIPanel>());

			topTabCoordinator.Dispose();

			if (contentController != null)
			{
				contentController.DisposeContent();
				contentController = null;
			}

			if (clanPromoteUI != null)
			{
				clanPromoteUI.Dispose();
				clanPromoteUI = null;
			}

			if (contentVH != null)
			{
				contentVH.Dispose();
				contentVH = null;
			}
		}

		public void Show(ClanVHStates initialState, int targetTab = 0, PropertyContainer data = null, System.Action onHide = null, System.Action<string, Dictionary<string, object>> onVisit = null)
		{
			this.data = data;
			this.onHide = onHide;
			this.onVisit = onVisit;

			// Clears any loading panel or fade left from an earlier session before the content is
			// rebuilt.
			HideLoadingPanel();
			gameObject.SetActive(true);

			// For the Clan state with the clan feature UI locked, this returns early and the
			// previous controller stays in place.
			ChangeContentController(initialState, targetTab);

			Kitty.Managers.PanelManager.AddPanel(GetComponent<UIPanel>(), true, true);
			Kitty.Managers.PanelManager.AddPanel(shortListScrollView.GetComponent<UIPanel>(), false, false);
			Kitty.Managers.PanelManager.AddPanel(longListScrollView.GetComponent<UIPanel>(), false, false);

			// Hide and Dispose unsubscribe this handler.
			InputManager.Instance.BackButtonPressed += OnBackButtonPressed;

			if (initialState == ClanVHStates.ClanInfo)
			{
				// Only ClanInfo overwrites the transition's clips, and nothing restores them, so a
				// later Clan show plays whatever clips the transition holds at that point.
				menuTransition.MenuAnimIn = clanInfoInAnim;
				menuTransition.MenuAnimOut = clanInfoOutAnim;
				menuTransition.TransitionIn(null, clanInfoScale);
			}
			else
			{
				menuTransition.TransitionIn(null);
			}
		}

		public void Hide()
		{
			Hide(false);
		}

		/// <summary>
		/// Hide the specified immediate.
		/// </summary>
		/// <param name="immediate">If set to <c>true</c> the onHide action will be invoked immediately.</param>
		public void Hide(bool immediate)
		{
			// Unregistering runs whether or not the window is active; the steps below apply only
			// to an active window.
			InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

			Kitty.Managers.PanelManager.RemovePanel(longListScrollView.GetComponent<UIPanel>());
			Kitty.Managers.PanelManager.RemovePanel(shortListScrollView.GetComponent<UIPanel>());
			Kitty.Managers.PanelManager.RemovePanel(GetComponent<UIPanel>());

			if (this.gameObject.activeSelf)
			{
				HideLoadingPanel();

				// Immediate hides deactivate first and then call onHide; animated hides call
				// onHide first and deactivate afterwards.
				if (immediate)
				{
					gameObject.SetActive(false);

					if (onHide != null)
					{
						onHide();
					}
				}
				else
				{
					menuTransition.TransitionOut(() =>
					{
						if (onHide != null)
						{
							onHide();
						}

						// The callback runs after the transition, when this object may already be
						// destroyed; Unity's overloaded null check catches that case.
						if (this.gameObject != null)
						{
							gameObject.SetActive(false);
						}
					});
				}
			}
		}

		private void Update()
		{
			if (contentController != null)
			{
				contentController.Update();
			}
		}

		private void UpdateView()
		{
			if (contentController != null)
			{
				contentController.UpdateContent();
			}
		}

		/// <summary>
		/// Order matters: the old controller is disposed before the new one is made, and the target
		/// tab is selected only after the tab layout is reset and the new content is set up and
		/// filled.
		/// </summary>
		public void ChangeContentController(ClanVHStates newState, int targetTab = 0)
		{
			if (newState == ClanVHStates.Clan && !SocialGate.ClanFeatureUIUnlocked)
			{
				return;
			}

			if (contentController != null)
			{
				contentController.DisposeContent();
				contentController = null;
			}

			// Returns null, after logging an error, for a state it does not handle; the tab layout
			// and selection still go ahead.
			contentController = ContentControllerFactory(newState);
			tabContainer = topTabCoordinator.UpdateTabLayout(newState);
			tabContainer.Reset();

			if (contentController != null)
			{
				contentController.InitContent(this);
				contentController.UpdateContent();
			}

			tabContainer.SelectTab(targetTab, true);
		}

		// Repositions to layout to ensure all list elements are at a specified position. This is an expensive operation.
		public void AddToList(Transform listInsert, UILayout list, bool repositionLayout)
		{
			// Passing false keeps the insert's local position, rotation and scale instead of
			// preserving its world placement.
			listInsert.SetParent(list.transform, false);
			if (repositionLayout)
			{
				list.Reposition();
			}
		}

		private void RemoveFromList(Transform listInsert, UILayout list, bool repositionLayout)
		{
			Destroy(listInsert.gameObject);
			if (repositionLayout)
			{
				list.Reposition();
			}
		}

		// Invisible objects still update and this will turn off updates for lists that aren't being used.

		public void SetActiveList(UILayout list)
		{
			// Only the list that matches is enabled; any other layout, or null, disables both.
			SetShortListActive(list == shortList);
			SetLongListActive(list == longList);
		}

		public void SetListsInactive()
		{
			SetShortListActive(false);
			SetLongListActive(false);
		}

		/// <summary>
		/// Any list other than shortList, including null, falls through to the long list.
		/// </summary>
		public void RepositionList(UILayout targetList, bool resetScrollView = true)
		{
			if (targetList == shortList)
			{
				shortList.Reposition();
				if (resetScrollView)
				{
					shortListScrollView.ResetPosition();
				}
			}
			else
			{
				longList.Reposition();
				if (resetScrollView)
				{
					longListScrollView.ResetPosition();
				}
			}
		}

		public UIScrollView GetListScrollView(UILayout list)
		{
			return list == shortList ? shortListScrollView : longListScrollView;
		}

		public void HideAllContent()
		{
			SetShortListActive(false);
			SetLongListActive(false);
			SetJoinClanActive(false);
			// Goes through the property, so the content view must already exist from Init.
			ClanContentVH.Hide();
		}

		public void SetShortListActive(bool active)
		{
			// Calls SetActive only when the state actually changes.
			if (shortListContainer.activeSelf != active)
			{
				shortListContainer.SetActive(active);
			}
		}

		public void SetLongListActive(bool active)
		{
			if (longListContainer.activeSelf != active)
			{
				longListContainer.SetActive(active);
			}
		}

		public void SetJoinClanActive(bool active)
		{
			if (joinClanInsert.activeSelf != active)
			{
				joinClanInsert.SetActive(active);
			}
		}

		public void SetHeaderText(string text)
		{
			headerText.text = text;
		}

		public void OnCloseClicked()
		{
			Hide();
		}

		public void OnVisitPlayerClicked(string userId)
		{
			if (onVisit != null)
			{
				// Only the user id is supplied; the dictionary argument is always null from this
				// path.
				onVisit(userId, null);
			}
		}

		public void OpenClanPromotion(Kitty.Social.Contacts.Contact player, gs.clan.Clan clan)
		{
			if (clanPromoteUI == null)
			{
				clanPromoteUI = AssetManager.Instance.Instantiate<GameObject>("ClanPromotionUI").GetComponent<ClanPromoteUI>();
				clanPromoteUI.transform.SetParent(clanContentTarget, false);
			}

			// Init runs again on every call with the new player and clan, reusing the single
			// instance.
			clanPromoteUI.Init(player, clan);
		}

		IClanContentController ContentControllerFactory(ClanVHStates contentState)
		{
			switch (contentState)
			{
				case ClanVHStates.Clan:
					return new ClanContentController();

				case ClanVHStates.ClanInfo:
					return new ClanInfoContentController();
			}
			logger.Error("{0} is not a valid content state", contentState);
			return null;
		}
		/// <summary>
		/// The back button behaves like the close button and runs the animated Hide.
		/// </summary>
		void OnBackButtonPressed(object sender, EventArgs e)
		{
			OnCloseClicked();
		}

		public void ShowLoadingPanel()
		{
			// Resets to fully transparent before reactivating, so a panel shown a second time
			// starts its fade from zero.
			LeanTween.cancel(alphaTweenTarget.gameObject); // Don't lerp the alpha if something else already is doing it.
			alphaTweenTarget.alpha = 0.0f;
			loadingPanel.gameObject.SetActive(true);

			// The panel is active but invisible for loadingPanelDelayTime before easing to 1. For
			// example, with a 0.5 s delay and a 0.25 s tween, it is fully visible about 0.75 s
			// after the call.
			LeanTween.delayedCall(alphaTweenTarget.gameObject, loadingPanelDelayTime, () =>
			{
				LeanTween.value(alphaTweenTarget.gameObject, 0.0f, 1.0f, loadingPanelTweenInTime).
				setEase(LeanTweenType.easeInSine).
				setOnUpdate((float x) =>
				{
					alphaTweenTarget.alpha = x;

				});
			});
		}

		// For simplicity sake, we're disabling it as opposed to using another tween to alpha it back in as they're equivalent in functionality.
		public void HideLoadingPanel()
		{
			loadingPanel.gameObject.SetActive(false);
			// Cancelling on the target also drops a pending delayed call, so hiding during the
			// delay stops the fade from starting later.
			LeanTween.cancel(alphaTweenTarget.gameObject);
		}
	}
}
