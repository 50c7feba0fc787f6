/*
 * Serves as a base MonoBehaviour for order crates, holding shared animation and UI-state names,
 * social-help request hooks, a help-ready sparkle effect and a helper portrait. Init records
 * whether the current game state is a visit. Subclasses override the empty handlers for the
 * manager's request-retrieval events, which are wired by AddSocialHelpRequestListeners. The
 * portrait loads in two async steps, contact info and then the display image, and Dispose unhooks
 * whatever is still pending.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Kitty.Managers;
using Kitty.DataModel;
using Kitty.Config;
using Kitty.Utils;
using Kitty.GameStates.Visit;
using Kitty.Social.Contacts;
using Kitty.Social.Requests;
using Kitty.GameStates.World.Buildings;
using gs;

namespace Kitty.GameStates.World
{
	public class BaseOrderCrate : MonoBehaviour
	{
		public const string ANIM_ENTER = "Enter";
		public const string ANIM_FILL = "Fill";
		public const string ANIM_CLOSE = "Close";
		public const string ANIM_CLOSED_IDLE = "ClosedIdle";
		public const string ANIM_SIGN_ENTER = "SignEnter";
		public const string ANIM_SIGN_IDLE = "SignIdle";
		public const string ANIM_SIGN_JIGGLE = "SignJiggle";
		public const string ANIM_JIGGLE = "Jiggle";
		public const string ANIM_OPEN_ENTER = "OpenEnter";
		public const string ANIM_OPEN_IDLE = "OpenIdle";
		public const string ANIM_OPEN_CLOSE = "OpenClose";
		public const string ANIM_OPEN_JIGGLE = "OpenJiggle";
		public const string ANIM_OPEN_BOUNCE = "OpenBounce";
		public const string ANIM_SPRITE_FILL = "spritefill";

		protected const string UI_STATE_ORDER_FILLABLE = "OrderFillable";
		protected const string UI_STATE_ORDER_NOT_FILLABLE = "OrderNotFillable";
		protected const string UI_STATE_ORDER_FILLABLE_HELP = "OrderFillableHelp";
		protected const string UI_STATE_ORDER_NOT_FILLABLE_HELP = "OrderNotFillableHelp";
		protected const string UI_STATE_ORDER_FILLED = "OrderFilled";
		protected const string UI_STATE_ORDER_FILLED_HELPED = "OrderFilledHelped";
		
		/// <summary>
		/// Loaded by LoadHelpReadyParticleSystem and instantiated under the crate.
		/// </summary>
		const string HELP_READY_PARTICLE_SYSTEM_ASSET_ID = "crate_help_ready_sparkles";

		[SerializeField]
		UnityEngine.UI.Image socialHelperImage;

		/// <summary>
		/// Set by subclasses and cleared in Dispose.
		/// </summary>
		protected SocialHelpManager.SocialHelpRequestEntry socialHelpPendingEntry = null;
		protected SocialHelpManager.SocialHelpRequestEntry socialHelpCompletedEntry = null;

		/// <summary>
		/// Set to true in Init when the game is in VisitState; nothing here resets it.
		/// </summary>
		protected bool inVisitState = false;

		protected Contact helperContact;
		IDisplayImageRequest socialHelperPortraitRequest;
		Sprite socialHelperImageSprite;

		ParticleSystem helpReadyPS;
		AssetLoadProxy helpReadyPSLoadProxy;

		public Contact HelperContact
		{
			get{ return helperContact; }
			set
			{
				helperContact = value;
			}
		}
		
		public virtual void Init()
		{
			VisitState visitState = KittyGameStateController.Instance.CurrentState as VisitState;
			if(visitState != null)
			{
				inVisitState = true;
			}
		}

		/// <summary>
		/// Detaches the portrait handler so a late image result no longer reaches this crate.
		/// </summary>
		public virtual void Dispose()
		{
			DestroyHelpReadyParticleSystem();
			RemoveSocialHelpRequestListeners();

			socialHelperImageSprite = null;
			
			socialHelpPendingEntry = null;
			socialHelpCompletedEntry = null;
			if(socialHelperPortraitRequest != null)
			{
				socialHelperPortraitRequest.TaskCompleted -= OnSocialHeperPortraitRequestSucceeded;
				socialHelperPortraitRequest = null;
			}
		}

		protected void AddReceivePendingRequestsListeners()
		{
			
			SocialHelpManager.UsersActiveRequestsRetrievedEvent += OnReceivedUsersPendingRequests;
			SocialHelpManager.UsersActiveRequestRetrievalFailedEvent += OnReceiveUsersPendingRequestsFailure;
		}

		protected void RemoveReceivePendingRequestsListeners()
		{
			SocialHelpManager.UsersActiveRequestsRetrievedEvent -= OnReceivedUsersPendingRequests;
			SocialHelpManager.UsersActiveRequestRetrievalFailedEvent -= OnReceiveUsersPendingRequestsFailure;
		}

		protected void AddReceiveCompletedRequestsListeners()
		{
			SocialHelpManager.UsersCompletedRequestsRetrievedEvent += OnReceivedUsersCompletedRequests;
			SocialHelpManager.UsersCompletedRequestRetrievalFailedEvent += OnReceivedUserCompletedRequestsFailure;
		}

		protected void RemoveReceiveCompletedRequestsListeners()
		{
			SocialHelpManager.UsersCompletedRequestsRetrievedEvent -= OnReceivedUsersCompletedRequests;
			SocialHelpManager.UsersCompletedRequestRetrievalFailedEvent -= OnReceivedUserCompletedRequestsFailure;
		}

		/// <summary>
		/// Removing before adding keeps one subscription per handler even if this is called
		/// repeatedly.
		/// </summary>
		public void AddSocialHelpRequestListeners()
		{
			RemoveSocialHelpRequestListeners();
			AddReceivePendingRequestsListeners();
			AddReceiveCompletedRequestsListeners();
		}

		public void RemoveSocialHelpRequestListeners()
		{
			RemoveReceivePendingRequestsListeners();
			RemoveReceiveCompletedRequestsListeners();
		}

		/// <summary>
		/// Empty hooks for subclasses, called once listeners are added.
		/// </summary>
		protected virtual void OnReceivedUsersPendingRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{

		}

		protected virtual void OnReceiveUsersPendingRequestsFailure()
		{

		}

		protected virtual void OnReceivedUsersCompletedRequests(List<SocialHelpManager.SocialHelpRequestEntry> entries)
		{

		}

		protected virtual void OnReceivedUserCompletedRequestsFailure()
		{

		}

		public virtual void OrderHelpedRequested()
		{
			SocialHelpManager.RetrieveUsersActiveRequests();
		}

		protected void LoadHelpReadyParticleSystem()
		{
			if(helpReadyPS != null)
			{
				return;
			}

			// The callback ignores a stale load: if DestroyHelpReadyParticleSystem cleared the
			// proxy or a newer load replaced it, no instance is created.
			helpReadyPSLoadProxy = AssetManager.Instance.LoadAssetAsync(HELP_READY_PARTICLE_SYSTEM_ASSET_ID, (loadProxy) => {
				
				if(loadProxy == null || loadProxy != helpReadyPSLoadProxy)
				{
					return;
				}
				helpReadyPS = AssetManager.Instance.Instantiate<GameObject>(HELP_READY_PARTICLE_SYSTEM_ASSET_ID).GetComponent<ParticleSystem>();
				helpReadyPS.transform.SetParent(this.transform, false);
			});
		}

		public void DestroyHelpReadyParticleSystem()
		{
			if(helpReadyPS != null)
			{
				GameObject.Destroy(helpReadyPS.gameObject);
				helpReadyPS = null;
			}
			if(helpReadyPSLoadProxy != null)
			{
				// Unloads by the proxy's LoadId, and clearing the proxy also makes an unfinished
				// load's callback do nothing.
				AssetManager.Instance.UnloadAssets(helpReadyPSLoadProxy.LoadId);
				helpReadyPSLoadProxy = null;
			}
		}

		protected void LoadSocialHelpersPortrait(string helperUserId)
		{
			// Skips when there is no image to fill or a portrait request is already running.
			if(socialHelperImage == null || socialHelperPortraitRequest != null)
			{
				return;
			}
			socialHelperImage.sprite = null;

			Contact helperContact = ContactsManager.GetContactById(helperUserId);
			ContactInfoRequest requestInfoRequest = ContactsManager.CreateGetContactInfoRequest(new Contact[]{ helperContact });
			requestInfoRequest.TaskCompleted += (obj) => {
				
				if(requestInfoRequest.Results != null)
				{
					List<Contact> helperContacts = requestInfoRequest.Results.Keys.ToList();
					if(helperContacts.Count > 0)
					{
						// Assigns the field through this because the local helperContact above
						// shadows it; only the first returned contact is used.
						this.helperContact = helperContacts[0];
						if(this.helperContact.Info != null)
						{
							socialHelperPortraitRequest = ContactsManager.CreateDisplayImageRequest(this.helperContact.Info.DisplayInfo.ImageUri);
							socialHelperPortraitRequest.TaskCompleted += OnSocialHeperPortraitRequestSucceeded;
							socialHelperPortraitRequest.StartTask();
						}
					}
				}
			};
			requestInfoRequest.StartTask();
		}

		void OnSocialHeperPortraitRequestSucceeded(IAsyncTask task)
		{
			// Returns when the request was cleared by Dispose before the image arrived.
			if(socialHelperPortraitRequest == null)
			{
				return;
			}
			socialHelperPortraitRequest.TaskCompleted -= OnSocialHeperPortraitRequestSucceeded;
			if(socialHelperPortraitRequest.RetrievedTexture == null)
			{
				return;
			}
			
			Texture texture = socialHelperPortraitRequest.RetrievedTexture;
			// Builds a sprite covering the whole texture with a centred pivot.
			socialHelperImageSprite = Sprite.Create(texture as Texture2D, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f,0.5f));
			socialHelperImage.sprite = socialHelperImageSprite;
			socialHelperPortraitRequest = null;
		}
	}
}
