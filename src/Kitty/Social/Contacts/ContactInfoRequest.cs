/*
 * Sorts the contacts in StartTask into those answered at once and those to fetch, then runs up to
 * two nested async steps. The server op's success handler sets Info on the Contact objects
 * themselves, adds them to Results, and starts the Facebook step. The Facebook request's
 * completion or error then ends this task. StopTask only sets a flag, which the handlers check
 * before they report anything.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using gs.clan;
using gs.data;
using Kitty.Social.Clans;
using Kitty.Social.Facebook;
using Kitty.Social.Requests;

namespace Kitty.Social.Contacts
{
    /// <summary>
    /// Fills in the Info of contacts (ContactsManager.CreateGetContactInfoRequest). An NPC friend's info comes from
    /// the config; a player whose Info is known is taken as is unless fetchFromServer; the others are asked of the
    /// server in one GetCombinedUserInfo op (their clans are cached in ClientClanManager), and, when the player is
    /// logged in to Facebook, Facebook friends get their Facebook name and picture. Results holds the contacts whose
    /// info was found, with it; the server's unknown players are left out. A failed server op fails the request.
    /// </summary>
    public class ContactInfoRequest : AsyncTask, IErrorRequest
    {
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<ContactInfoRequest>();

        private readonly List<Contact> contacts;
        private readonly bool fetchFromServer;
        /// <summary>
        /// Set by StopTask. Once it is set, the handlers neither write results nor end the task,
        /// except the Facebook completion handler, which still applies names before it checks the
        /// flag.
        /// </summary>
        private bool stopped;

        public ContactInfoRequest(IEnumerable<Contact> contacts, bool fetchFromServer) : base(null)
        {
            // Nulls are dropped and duplicates are removed by Contact's own equality, so each
            // contact is handled once per run.
            this.contacts = contacts.Where(contact => contact != null).Distinct().ToList();
            this.fetchFromServer = fetchFromServer;
            Results = new Dictionary<Contact, ContactInfo>();
        }

        public Dictionary<Contact, ContactInfo> Results { get; private set; }

        public APIError ErrorResult { get; private set; }

        public override void StartTask()
        {
            // Cleared so that a task started again after a stop reports its outcome.
            stopped = false;
            List<Contact> toFetch = new List<Contact>();
            foreach (Contact contact in contacts)
            {
                // NPC contacts never go to the server; their Info is built once from the config
                // and then kept.
                if (contact.BackingNetwork == BackingNetwork.Config)
                {
                    if (contact.Info == null)
                    {
                        contact.Info = ContactInfo.FromNPCDef(contact.UserId);
                    }
                    AddResult(contact);
                }
                else if (contact.Info != null && !fetchFromServer)
                {
                    AddResult(contact);
                }
                else
                {
                    toFetch.Add(contact);
                }
            }

            // When nothing needs the server the task ends here, and the Facebook step is skipped
            // as well, even for known Facebook contacts.
            if (toFetch.Count == 0)
            {
                Complete();
                return;
            }

            // One op covers every contact to fetch, and the response is looked up by each
            // contact's UserId.
            GetCombinedUserInfoRequest request = new GetCombinedUserInfoRequest(toFetch.Select(contact => (object)contact.UserId).ToList());
            request.OperationSucceeded += response =>
            {
                if (stopped)
                {
                    return;
                }
                foreach (Contact contact in toFetch)
                {
                    object entry;
                    // A missing or null entry leaves the contact out of Results but keeps whatever
                    // Info it had. For example, with fetchFromServer a known player the server
                    // does not return keeps the old Info yet is not reported.
                    if (response == null || !response.TryGetValue(contact.UserId, out entry) || entry == null)
                    {
                        continue;
                    }
                    Clan clan = Data.Opt(entry, GetCombinedUserInfoRequest.CLAN_PATH) as Clan;
                    if (clan != null)
                    {
                        ClientClanManager.CacheClan(clan);
                    }
                    // A fresh ContactInfo replaces the old one, and ClanId stays null when the
                    // entry has no clan.
                    contact.Info = new ContactInfo
                    {
                        DisplayInfo = Data.Opt(entry, GetCombinedUserInfoRequest.DISPLAY_INFO_PATH) as DisplayInfo,
                        PlayerInfo = Data.Opt(entry, GetCombinedUserInfoRequest.PLAYER_INFO_PATH) as PlayerInfo,
                        ClanId = clan != null ? clan.id : null
                    };
                    AddResult(contact);
                }
                // Called only after every fetched contact is in Results, because the Facebook step
                // picks its contacts from Results.
                FetchFacebookDisplayInfo();
            };
            request.OperationFailed += error =>
            {
                if (stopped)
                {
                    return;
                }
                ErrorResult = error;
                Error();
            };
            request.StartTask();
        }

        public override void StopTask()
        {
            stopped = true;
        }

        private void AddResult(Contact contact)
        {
            // Only contacts with Info enter Results, which is what lets the Facebook step set
            // DisplayInfo on them without a null check.
            if (contact.Info != null)
            {
                Results[contact] = contact.Info;
            }
        }

        private void FetchFacebookDisplayInfo()
        {
            // Includes Facebook contacts that were answered from known Info, not just those
            // fetched now.
            List<Contact> facebookContacts = Results.Keys.Where(contact => contact.BackingNetwork == BackingNetwork.Facebook).ToList();
            if (!FB.IsLoggedIn || facebookContacts.Count == 0)
            {
                Complete();
                return;
            }
            FacebookDisplayInfoRequest request = new FacebookDisplayInfoRequest(facebookContacts.Select(contact => contact.UserId));
            request.TaskCompleted += _ =>
            {
                foreach (Contact contact in facebookContacts)
                {
                    DisplayInfo displayInfo;
                    // A missing or empty Facebook name keeps the server's display info; Results
                    // shares the same ContactInfo object, so it sees the change.
                    if (request.Results.TryGetValue(contact.UserId, out displayInfo) && !string.IsNullOrEmpty(displayInfo.Name))
                    {
                        contact.Info.DisplayInfo = displayInfo;
                    }
                }
                if (!stopped)
                {
                    Complete();
                }
            };
            request.TaskError += _ =>
            {
                // The server's info is still good; Facebook only adds names and pictures.
                logger.Warn("Cannot get Facebook display info: {0}", request.ErrorResult);
                if (!stopped)
                {
                    Complete();
                }
            };
            request.StartTask();
        }
    }
}
