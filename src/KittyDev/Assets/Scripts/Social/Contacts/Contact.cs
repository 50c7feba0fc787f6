using System.Collections.Generic;
using gs.data;

namespace Kitty.Social.Contacts
{
	/// <summary>
	/// Represents a person in this game, whether they are connected to the player
	/// as a friend currently or not.
	/// </summary>
	public class Contact
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="userId">Player ID of contact.</param>
		/// <param name="backingNetwork">Optional: Backing network of the contact. Determined from userId if not provided.</param>
		/// <param name="isFacebookFriend">Optional: Flag indicating if this contact is a Facebook friend of the local player.</param>
		public Contact(string userId,
		               Kitty.Social.Contacts.BackingNetwork backingNetwork = Social.Contacts.BackingNetwork.Unknown,
		               bool isFacebookFriend = false)
		{
			IsFacebookFriend = isFacebookFriend;

			// The network must be resolved before UserId, because the "fb" prefix depends on it.
			BackingNetwork = (backingNetwork == Social.Contacts.BackingNetwork.Unknown) ?
				ResolveBackingNetwork(userId) :
				backingNetwork;

			// Facebook ids are normalized to carry the "fb" prefix: "12345" resolves to Facebook
			// and is stored as "fb12345", while "fb12345" is kept as is.
			UserId = (BackingNetwork == Social.Contacts.BackingNetwork.Facebook) && (!userId.StartsWith("fb")) ?
				"fb" + userId :
				userId;

			if (BackingNetwork == Social.Contacts.BackingNetwork.Config)
			{
				// NPC info is looked up from the id as passed in, which is unchanged for Config
				// contacts.
				Info = Social.Contacts.ContactInfo.FromNPCDef(userId);
			}
		}

		/// <summary>
		/// Player id of this contact.
		/// </summary>
		public string UserId { get; private set; }

		/// <summary>
		/// Player id of this contact without any social network prefixes.
		/// </summary>
		public string SanitizedUserId { get { return UserId.StartsWith("fb") ? UserId.Substring("fb".Length) : 
					UserId.StartsWith("lanvania") ? UserId.Substring("lanvania".Length) : UserId; } }

		/// <summary>
		/// Gets the network this contact is backed by.
		/// </summary>
		/// <value>The backing network.</value>
		public BackingNetwork BackingNetwork { get; private set; }

		/// <summary>
		/// Gets the contact info, if it is available.
		/// </summary>
		/// <value>The info.</value>
		public ContactInfo Info { get; set; }

		/// <summary>
		/// Gets a value indicating whether this Facebook friend of the local player.
		/// </summary>
		/// <value><c>true</c> if the contact is a facebook friend; otherwise, <c>false</c>.</value>
		public bool IsFacebookFriend { get; set; }

		/// <summary>
		/// Resolves the backing network from a given player ID.
		/// </summary>
		/// <returns>The backing network.</returns>
		/// <param name="userId">User identifier.</param>
		public static BackingNetwork ResolveBackingNetwork(string userId)
		{
			// userId must be non-empty, because its first character is read. A leading digit
			// counts as a bare Facebook id.
			if ((userId.StartsWith("fb")) || (char.IsDigit(userId[0])))
			{
				return Social.Contacts.BackingNetwork.Facebook;
			}
			else if (userId.StartsWith("npc"))
			{
				return Social.Contacts.BackingNetwork.Config;
			}
			else
			{
				// Any id not matching "fb", a leading digit or "npc" falls through to LANVANIA.
				return Social.Contacts.BackingNetwork.LANVANIA;
			}
		}

		/// <summary>
		/// Creates the add friend request.
		/// </summary>
		/// <returns>The add friend request.</returns>
		public IAddFriendRequest CreateAddFriendRequest()
		{
			return new ContactAddFriendRequest(this);
		}

		/// <summary>
		/// Creates the remove friend request.
		/// </summary>
		/// <returns>The remove friend request.</returns>
		public IRemoveFriendRequest CreateRemoveFriendRequest()
		{
			return new ContactRemoveFriendRequest(this);
		}

		/// <summary>
		/// Converts to json.
		/// </summary>
		/// <returns>The to json.</returns>
		public object ToJson()
		{
			Dictionary<string, object> obj = new Dictionary<string, object>();
			obj.Add("id", UserId);
			// "contactinfo" is written as null when no info has been loaded.
			obj.Add("contactinfo", (Info != null) ? Info.ToJson() : null);
			obj.Add("backingnetwork", BackingNetwork.ToString());
			return obj;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Kitty.Social.Contacts.Contact"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Kitty.Social.Contacts.Contact"/>.</returns>
		public override string ToString()
		{
			return base.ToString() + " " + JSON.Stringify(ToJson());
		}
	}
}
