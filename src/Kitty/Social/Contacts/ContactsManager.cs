using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using gs;
using Kitty.Managers;
using Kitty.Social.Facebook;
using Kitty.Social.LANVANIAFriends;
using Kitty.Social.Requests;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.Social.Contacts
{
    /// <summary>
    /// The player's contacts: one Contact object per user id (GetContactById), whose Info the info requests fill
    /// in and keep until InvalidateContactCache; the friend list, kept once fetched; and the display images
    /// fetched from URLs, kept by URL.
    /// Friends come from the config's NPC friends ("npcs" entries with "friend": true), and, with a game server,
    /// from the player's LANVANIA friends and, when logged in to Facebook, their Facebook friends. Offline (no
    /// server url) the friend list is the NPCs, and friends cannot be added or removed (CanManageFriends).
    /// </summary>
    public static class ContactsManager
    {
        public const string ADMIN_USER_ID = "admin";
        private const string ADMIN_NAME_LOC = "inbox-admin-sender";
        private const string ADMIN_IMAGE = "icon-admin";

        private static readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();
        private static readonly Dictionary<string, Texture> imageCache = new Dictionary<string, Texture>();
        private static ICollection<Contact> cachedFriends;
        private static Contact adminContact;

        /// <summary>True when the game has a server to keep the player's friends (the server url is set).</summary>
        public static bool CanManageFriends
        {
            get { return !string.IsNullOrEmpty(Utils.Environment.Instance.ServerURL); }
        }

        /// <summary>The sender of the game team's messages (inbox admin messages).</summary>
        public static Contact AdminContact
        {
            get
            {
                if (adminContact == null)
                {
                    adminContact = new Contact(ADMIN_USER_ID, BackingNetwork.LANVANIA);
                    adminContact.Info = new ContactInfo
                    {
                        DisplayInfo = new DisplayInfo { Name = LocalizationUtils.Get(ADMIN_NAME_LOC), ImageUri = ADMIN_IMAGE }
                    };
                }
                return adminContact;
            }
        }

        /// <summary>The contact for userId: the same object for the same id, its Info filled in when it is known.</summary>
        public static Contact GetContactById(string userId)
        {
            Contact contact;
            if (!contacts.TryGetValue(userId, out contact))
            {
                contact = new Contact(userId);
                contacts.Add(userId, contact);
            }
            return contact;
        }

        /// <summary>Forgets what is known about userId, so that the next info request asks the server again.</summary>
        public static void InvalidateContactCache(string userId)
        {
            Contact contact;
            if (contacts.TryGetValue(userId, out contact) && contact.BackingNetwork != BackingNetwork.Config)
            {
                contact.Info = null;
            }
        }

        /// <summary>The player's friends: the list fetched last, unless bypassCache or there is none yet.</summary>
        public static IFriendListRequest CreateGetFriendsListRequest(bool bypassCache)
        {
            if (!bypassCache && cachedFriends != null)
            {
                return new CachedFriendListRequest(cachedFriends);
            }

            List<IFriendListRequest> sources = new List<IFriendListRequest> { new Kitty.Social.Requests.NPCFriendsRequest() };
            if (CanManageFriends)
            {
                sources.Add(new LANVANIAFriendsRequest());
                if (FB.IsLoggedIn)
                {
                    sources.Add(new FacebookFriendsRequest());
                }
            }

            GroupedFriendListRequest request = new GroupedFriendListRequest(sources);
            request.TaskCompleted += _ => CacheFriends(request.Friends);
            return request;
        }

        /// <summary>The player's friends with their Info filled in.</summary>
        public static PopulatedFriendListRequest CreateGetPopulateFriendListRequest(bool bypassCache)
        {
            return new PopulatedFriendListRequest(bypassCache);
        }

        /// <summary>Fills in the Info of contacts; fetchFromServer asks the server even for those already known.</summary>
        public static ContactInfoRequest CreateGetContactInfoRequest(IEnumerable<Contact> contacts, bool fetchFromServer = false)
        {
            return new ContactInfoRequest(contacts, fetchFromServer);
        }

        /// <summary>Fetches a display image: an http(s) URL (kept once fetched), else a texture asset id.</summary>
        public static IDisplayImageRequest CreateDisplayImageRequest(string imageUri)
        {
            if (imageUri != null && (imageUri.StartsWith("http://") || imageUri.StartsWith("https://")))
            {
                Texture cached;
                if (imageCache.TryGetValue(imageUri, out cached))
                {
                    return new CachedDisplayImageRequest(cached);
                }
                WWWTextureRequest request = new WWWTextureRequest(imageUri);
                request.TaskCompleted += _ => imageCache[imageUri] = request.RetrievedTexture;
                return request;
            }
            return new TextureAssetRequest(imageUri);
        }

        /// <summary>The name to show for a contact: their display name, else their city's name, else their id.</summary>
        public static string ConstructPlayerName(Contact contact)
        {
            if (contact == null)
            {
                return string.Empty;
            }
            ContactInfo info = contact.Info;
            if (info != null && info.DisplayInfo != null && !string.IsNullOrEmpty(info.DisplayInfo.Name))
            {
                return info.DisplayInfo.Name;
            }
            if (info != null && info.PlayerInfo != null && !string.IsNullOrEmpty(info.PlayerInfo.CityName))
            {
                return info.PlayerInfo.CityName;
            }
            return contact.SanitizedUserId;
        }

        /// <summary>The friends fetched last and the other members of the player's clan.</summary>
        public static List<Contact> GetCachedFriendsAndClanMateContacts()
        {
            List<Contact> result = cachedFriends != null ? cachedFriends.ToList() : new List<Contact>();
            gs.clan.Clan clan = GS.Api != null ? GS.Api.ClanManager.currentClan : null;
            if (clan != null)
            {
                string self = ServerIdentityManager.ClientIdentity;
                foreach (string playerId in clan.players.Keys)
                {
                    if (playerId != self && result.All(contact => contact.UserId != playerId))
                    {
                        result.Add(GetContactById(playerId));
                    }
                }
            }
            return result;
        }

        /// <summary>Forgets every contact, friend and image (a new player, a reset).</summary>
        public static void Clear()
        {
            contacts.Clear();
            imageCache.Clear();
            cachedFriends = null;
            adminContact = null;
        }

        private static void CacheFriends(ICollection<Contact> friends)
        {
            if (friends == null)
            {
                return;
            }
            foreach (Contact friend in friends)
            {
                Contact known;
                if (contacts.TryGetValue(friend.UserId, out known) && known != friend)
                {
                    if (friend.Info == null)
                    {
                        friend.Info = known.Info;
                    }
                    friend.IsFacebookFriend |= known.IsFacebookFriend;
                }
                contacts[friend.UserId] = friend;
            }
            cachedFriends = friends;
        }
    }
}
