/*
 * Builds a help-completed toaster's text from the helper contact and help entry in its data, and
 * on release passes the entry's help type to an Action<string> callback. The static pair keeps a
 * per-entry flag in PlayerPrefs so each entry's toaster can be shown once; nothing in this class
 * calls them.
 */
using System;
using System.Collections.Generic;
using Kitty.Managers;
using Kitty.Social.Contacts;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.UI.Toaster
{
	/// <summary>
	/// A notice that someone filled one of the player's help requests: the helper ("helper_contact") and what was helped
	/// ("help-entry"); a tap runs "on_tap_callback" with the kind of help. Which entries were already shown is kept on
	/// the device (HasShownToasterForEntry / MarkToasterAsShown).
	/// </summary>
	public class SocialHelpCompleteToaster : BaseToaster
	{
		/// <summary>
		/// Each entry gets its own key, e.g. entry "42" gives "social-help-toaster-shown-42"; a
		/// nonzero value means shown.
		/// </summary>
		private const string SHOWN_PREF_KEY_FORMAT = "social-help-toaster-shown-{0}";

		[SerializeField] private TMPro.TextMeshPro bodyLabel;

		public override string ToasterType
		{
			get { return ToasterTypes.SOCIAL_HELP_COMPLETED; }
		}

		public static bool HasShownToasterForEntry(string entryId)
		{
			return PlayerPrefs.GetInt(string.Format(SHOWN_PREF_KEY_FORMAT, entryId), 0) != 0;
		}

		public static void MarkToasterAsShown(string entryId)
		{
			PlayerPrefs.SetInt(string.Format(SHOWN_PREF_KEY_FORMAT, entryId), 1);
		}

		public override void Init(Core.PropertyContainer data)
		{
			base.Init(data);
			// A missing key leaves helper or entry null, which makes the matching placeholder an
			// empty string.
			Contact helper = data.ContainsKey("helper_contact") ? data.Get<Contact>("helper_contact") : null;
			SocialHelpManager.SocialHelpRequestEntry entry = data.ContainsKey("help-entry") ? data.Get<SocialHelpManager.SocialHelpRequestEntry>("help-entry") : null;
			if (bodyLabel != null)
			{
				// {ITEM} uses the item definition's display-name id when the good has one,
				// otherwise the good id itself goes to localization.
				bodyLabel.text = LocalizationUtils.Get("social-help-completed-toaster", new Dictionary<string, string>
				{
					{ "{PLAYER}", helper != null ? ContactsManager.ConstructPlayerName(helper) : string.Empty },
					{ "{ITEM}", entry != null && !string.IsNullOrEmpty(entry.GoodId) ? LocalizationUtils.Get(ItemManager.GetItemDef(entry.GoodId) != null ? ItemManager.GetItemDef(entry.GoodId).DisplayNameId : entry.GoodId) : string.Empty }
				});
			}
		}

		protected override void OnPress(bool isPressed)
		{
			if (!isPressed && Data != null && Data.ContainsKey("on_tap_callback"))
			{
				Action<string> onTap = Data.Get<Action<string>>("on_tap_callback");
				SocialHelpManager.SocialHelpRequestEntry entry = Data.ContainsKey("help-entry") ? Data.Get<SocialHelpManager.SocialHelpRequestEntry>("help-entry") : null;
				if (onTap != null)
				{
					// The callback still runs without an entry, getting null as the help type.
					onTap(entry != null ? entry.Type : null);
				}
			}
			base.OnPress(isPressed);
		}
	}
}
