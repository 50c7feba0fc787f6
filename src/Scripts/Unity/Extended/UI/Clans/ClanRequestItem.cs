/*
 * Shows one pending request to join the clan: the requester's contact and, if present, the message
 * they sent. Init fills the row and Dispose empties it. The visit, approve and deny buttons
 * forward to the owning ClanContentController, passing the row itself or its player id.
 */
using Kitty.DataModel.Clans;
using Kitty.Managers;
using Kitty.Social.Clans.Ops;
using Kitty.Social.Contacts;
using Kitty.Social.UI;
using TMPro;
using UnityEngine;

namespace Kitty.Social
{
	public class ClanRequestItem : MonoBehaviour
	{
		public const string ASSET_ID = "ClanRequestItem";
		
		[SerializeField] private ContactRenderer contactRenderer;
		[SerializeField] private UIPanel imageMask;
		
		[SerializeField] private GameObject messageFooter;
		[SerializeField] private TextMeshPro messageLabel;
		
		private ClanContentController clanController;
		private Contact contact;
		
		public string PlayerId
		{
			get { return contact.UserId; }
		}
		
		public void Init(ClanContentController clanController, Contact contact, int maskDepth)
		{
			this.clanController = clanController;
			
			this.contact = contact;
			contactRenderer.Contact = contact;
			
			// Mask depth comes from the caller, so each row in a list can get its own value.
			imageMask.depth = maskDepth;
			
			UpdateView();
		}
		
		private void UpdateView()
		{
			string message = ClanDataManager.GetRequestToJoinMessage(PlayerId);
			// The footer is hidden when the message is null or empty.
			messageFooter.SetActive(!string.IsNullOrEmpty(message));
			messageLabel.text = message;
			gameObject.SetActive(true);
		}
		
		public void Dispose()
		{
			gameObject.SetActive(false);
			clanController = null;
			contact = null;
			contactRenderer.Contact = null;
		}
		
		public void OnVisitPresssed() { clanController.OnVisitPressed(PlayerId); }
		/// <summary>
		/// The row passes itself so the controller can read PlayerId and handle the row afterwards.
		/// </summary>
		public void OnApprovePressed() { clanController.AcceptJoinRequest(this); }
		public void OnDenyPressed() { clanController.DeclineJoinRequest(this); }
	}
}
