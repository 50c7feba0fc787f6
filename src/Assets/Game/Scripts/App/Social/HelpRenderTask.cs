using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using Kitty.GameStates.World.UI.Social.Helping;
using Kitty.Managers;
using Kitty.Social.Contacts;

namespace Kitty.Social
{

    /// <summary>
    /// Encapsulates all of the logic for loading contacts and extra data and
    /// spawning help entry objects.
    /// </summary>
    public class HelpRenderTask : AsyncTask, IDisposable
    {

        /// <summary>
        /// Threshold for how many total objects we should throttle down to if we've reach a certain # of objects.
        /// When we do about this, we show more requests from friends and clan members and less from random players.
        /// </summary>
        public const int MAX_REQUESTS_LOW_THRESHOLD = 20;

        /// <summary>
        /// The max number of requests we will show.
        /// </summary>
        public const int MAX_REQUESTS_LOW = 30;

        /// <summary>
        /// Max requests we can show if friends+clans are over their limit.
        /// </summary>
        public const int MAX_REQUESTS_HIGH = 60;

        /// <summary>
        /// Max requests the show of friends + clan requests number above thresh hold.
        /// </summary>
        public const int MAX_REQUEST_HIGH_MAX_FRIENDS_CLANS = 25;

        /// <summary>
        /// Initializes a new instance of the <see cref="Kitty.Social.HelpRenderTask"/> class.
        /// </summary>
        /// <param name="template">Template.</param>
        /// <param name="helpRequests">Help requests.</param>
        public HelpRenderTask(HelpEntryUIController template, Dictionary<string, List<SocialHelpManager.SocialHelpRequestEntry>> helpRequests)
            : base(null)
        {
            // The template must not be null, because it is deactivated below unconditionally.
            // Clones start inactive too, since Instantiate copies the active flag.
            this.template = template;
            this.helpRequests = helpRequests;

            // Hide template so we don't actually render it
            template.gameObject.SetActive(false);
        }

        /// <summary>
        /// Gets the error result.  Will only be set if the task error'd.
        /// </summary>
        /// <value>The friends list request API error.</value>
        public gs.APIError ErrorResult { get; private set; }

// =========== IDisposable Implementation ============================================================================

        /// <summary>
        /// Forcibly dispose of the task and all references to it, allowing for clean GC later.
        /// </summary>
        public void Dispose()
        {

            // Make sure we don't keep a refernce to the template
            this.template = null;

            // Unsubscribing keeps a request that completes after disposal from calling back into
            // this task.
            if (this.friendListRequest != null)
            {
                // Unlisten to friends list request task
                this.friendListRequest.TaskCompleted -= this.OnFriendsListRequestComplete;
                this.friendListRequest.TaskError -= this.OnFriendsListRequestError;
                this.friendListRequest = null;
            }

            if (this.infoRequest != null)
            {
                // Unlisten to info request task
                this.infoRequest.TaskCompleted -= this.OnInfoRequestComplete;
                this.infoRequest.TaskError -= this.OnInfoRequestError;
                this.infoRequest = null;
            }

            // The null filter skips entries Unity has already destroyed. Both lists are set to
            // null here, so callers must read FriendClanControllers and RandomPlayerControllers
            // before calling Dispose.
            if (this.friendClanControllers != null)
            {
                // Go through all of the controllers and destroy them
                foreach (HelpEntryUIController friendController in this.friendClanControllers.Where(x => x != null))
                {
                    UnityEngine.Object.Destroy (friendController.gameObject);
                }
                this.friendClanControllers = null;
            }

            if (this.randomPlayerControllers != null)
            {
                foreach (HelpEntryUIController randomPlayerController in this.randomPlayerControllers.Where(x => x != null))
                {
                    UnityEngine.Object.Destroy (randomPlayerController.gameObject);
                }
                this.randomPlayerControllers = null;
            }
        }
        
// ========== AsyncTask Implementation ===============================================================================

        /// <summary>
        /// Starts the render task. Immediately sets up friends list request and tells it to start.
        /// </summary>
        public override void StartTask()
        {
            // With no requests, the task completes without any server calls, and both controller
            // lists stay empty rather than null.
            if (helpRequests == null || helpRequests.Count == 0)
            {
                this.Complete();
                return;
            }

            // Setup the friends request task but don't start it
            this.friendListRequest = ContactsManager.CreateGetFriendsListRequest(/* autoStart */ false);

            // Listen for friends request to finish and start it
            this.friendListRequest.TaskCompleted += this.OnFriendsListRequestComplete;
            this.friendListRequest.TaskError += this.OnFriendsListRequestError;
            this.friendListRequest.StartTask();
        }

// ========== Event Listeners ========================================================================================

        /// <summary>
        /// Handles successful completion of the friends list request.
        /// Starts the info request to get more information about the user's friends.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnFriendsListRequestComplete(IAsyncTask task)
        {
            // Next, get extra information about the friends List
            StartGetContactInfoRequest();
        }
        
        /// <summary>
        /// Handles error completion of the friends request.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnFriendsListRequestError(IAsyncTask task)
        {
            // A failed friend list request does not fail the task; the info request still runs.
            // IsUserInFriendsList then uses whatever Friends holds, and returns false when it is
            // null.
            StartGetContactInfoRequest();
        }

        /// <summary>
        /// Starts the get contact info request.
        /// </summary>
        private void StartGetContactInfoRequest()
        {
            // Create a list of IDs
            List<Contact> contacts = new List<Contact>();
            foreach (var requestKeypair in helpRequests)
            {
                // Users with no pending request entries are skipped, so every contact queried has
                // at least one entry.
                if (requestKeypair.Value == null || requestKeypair.Value.Count() == 0)
                {
                    continue;
                }

                // Contacts are built from user IDs only; friend and clan membership is decided
                // once the info request completes.
                contacts.Add(new Contact(requestKeypair.Key, BackingNetwork.Unknown, /*isFriend*/ false));
            }

            this.infoRequest = ContactsManager.CreateGetContactInfoRequest(contacts, /* autoStart */ false);
            
            // Listen for friends request to finish and start it
            this.infoRequest.TaskCompleted += this.OnInfoRequestComplete;
            this.infoRequest.TaskError += this.OnInfoRequestError;
            this.infoRequest.StartTask();
        }

        /// <summary>
        /// Handles successful completion of the info request.
        /// Uses contacts and their extra info to instantiate and initialize controllers.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnInfoRequestComplete(IAsyncTask task)
        {
            List<Contact> friends = new List<Contact>();
            List<Contact> clans   = new List<Contact>();
            List<Contact> randoms = new List<Contact>();
                
            foreach(Contact contact in infoRequest.Results.Keys)
            {
                // Results for users without a help request produce no entry.
                if (!helpRequests.ContainsKey(contact.UserId))
                {
                    continue;
                }

                // A user who is both a friend and a clan member is counted once, as a friend.
                if (IsUserInFriendsList(contact.UserId))
                {
                    friends.Add(contact);
                }
                else if (IsUserInClan(contact.UserId))
                {
                    clans.Add(contact);
                }
                else
                {
                    randoms.Add(contact);
                }
            }

            // Make fetch random from those we have
            randoms.Randomize();

            // Find out how many we need to show
            int maxRequests = (friends.Count + clans.Count > MAX_REQUESTS_LOW_THRESHOLD)
                                ? MAX_REQUESTS_HIGH
                                : MAX_REQUESTS_LOW;

            // More than 20 friend and clan requests raise the cap from 30 to 60. For example, 15
            // friends plus 6 clan members give 21, so the cap is 60, while a total of exactly 20
            // keeps the cap at 30.
            if (maxRequests == MAX_REQUESTS_LOW)
            {
                friends.AddRange(clans);

                // In this branch friends plus clans is at most 20, so the overshoot (total minus
                // 30) is always taken from randoms and never exceeds randoms.Count. For example,
                // 12 friends and clan members with 25 randoms total 37, so 7 randoms are removed
                // and 18 remain.
                int numFriendsClans = friends.Count;
                int numRandoms      = randoms.Count;
                int totalRequests   = numFriendsClans + numRandoms;

                // It's possible that friends + clans don't add up to the max request count.
                // In this case, just fill in help request list from other requests
                if (totalRequests > maxRequests)
                {
                    int numRequestsToRemove = totalRequests - maxRequests;
                    randoms.RemoveRange(0, numRequestsToRemove);
                }
            }
            else
            {
                // Show random # of fiends and clans and replace rest with random players

                if (friends.Count > MAX_REQUEST_HIGH_MAX_FRIENDS_CLANS)
                {
                    // Friends and clan members are each capped at 25, and each list is shuffled
                    // before its front is trimmed.
                    friends.Randomize();
                    friends.RemoveRange(0, friends.Count - MAX_REQUEST_HIGH_MAX_FRIENDS_CLANS);
                }

                if (clans.Count > MAX_REQUEST_HIGH_MAX_FRIENDS_CLANS)
                {
                    clans.Randomize();
                    clans.RemoveRange(0, clans.Count - MAX_REQUEST_HIGH_MAX_FRIENDS_CLANS);
                }

                friends.AddRange(clans);

                // The combined list now holds at most 50 entries, so at least 10 slots remain for
                // random players. For example, 40 friends and 5 clan members give 25 + 5 = 30,
                // which leaves 30 random slots.
                int numRandomRequestsNeeded = maxRequests - friends.Count;
                if (randoms.Count > numRandomRequestsNeeded)
                {
                    randoms.RemoveRange(0, randoms.Count - numRandomRequestsNeeded);
                }
            }

            // Randomize friends + clans
            friends.Randomize();

            CreateUIControllersFromContacts(friends, friendClanControllers);
            CreateUIControllersFromContacts(randoms, randomPlayerControllers);

            // Completes even when both lists are empty.
            this.Complete();
        }
        
        /// <summary>
        /// Handles error completion of the info request.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnInfoRequestError(IAsyncTask task)
        {
            this.ErrorResult = this.infoRequest.ErrorResult;
            // This is the only place the task raises Error, so ErrorResult is always set when
            // TaskError listeners run.
            this.Error();
        }

// ========== Private Methods ========================================================================================

        /// <summary>
        /// Creates the UI controllers from the contact list, if the list is not null.
        /// Adds then to the specified list or creates a new list if one isn't set.
        /// </summary>
        /// <param name="contacts">Contacts.</param>
        /// <param name="listToAddTo">List to add to.</param>
        private void CreateUIControllersFromContacts(List<Contact> contacts, List<HelpEntryUIController> listToAddTo)
        {
            if (contacts == null)
            {
                return;
            }

            foreach(var friendContact in contacts)
            {
                var controller = InstantiateHelpEntryController(friendContact);
                if (controller == null)
                {
                    continue;
                }

                if (listToAddTo == null)
                {
                    listToAddTo = new List<HelpEntryUIController>(contacts.Count);
                }
                // Inserting at the front reverses the order, so contacts [A, B, C] give [C, B, A].
                listToAddTo.Insert(0, controller);
            }
        }
        
        /// <summary>
        /// Instantiates a help entry controller object that renders a user that's requested a help.
        /// </summary>
        /// <returns>The help entry controller.</returns>
        /// <param name="contact">Contact.</param>
        private HelpEntryUIController InstantiateHelpEntryController(Contact contact)
        {
            // Returns null for users without a request entry; CreateUIControllersFromContacts
            // skips these.
            if (!helpRequests.ContainsKey(contact.UserId))
            {
                return null;
            }

            // The clone is created at the root; HelpListVH.AddControllersToList later attaches it
            // to the layout.
            HelpEntryUIController controller = ((UnityEngine.GameObject)UnityEngine.Object.Instantiate(this.template.gameObject)).GetComponent<HelpEntryUIController> ();
            controller.Initialize (contact, helpRequests[contact.UserId]);
            return controller;
        }

        /// <summary>
        /// Checks whether a user is in the friends list.
        /// </summary>
        /// <returns><c>true</c>, if user in friends list was ised, <c>false</c> otherwise.</returns>
        /// <param name="userId">User identifier.</param>
        private bool IsUserInFriendsList(string userId)
        {
            if (friendListRequest.Friends == null)
            {
                return false;
            }

            // This is a linear scan of Friends for each lookup, so the total cost grows with
            // friends times contacts.
            return friendListRequest.Friends.Where(contact => contact.UserId == userId).Count() > 0;
        }

        /// <summary>
        /// Determines whether a specified user is in the same clan as our user.
        /// </summary>
        /// <returns><c>true</c> if this instance is in clan the specified userId; otherwise, <c>false</c>.</returns>
        /// <param name="userId">User identifier.</param>
        private bool IsUserInClan(string userId)
        {
            // With no current clan, no one counts as a clan member.
            if (gs.GS.Api.ClanManager.currentClan == null)
            {
                return false;
            }
            // Clan players are looked up by user ID; the cast throws if players is not a
            // string-keyed dictionary.
            return ((IDictionary<string, object>)gs.GS.Api.ClanManager.currentClan.players).ContainsKey(userId);
        }

        #region Properties

        public List<HelpEntryUIController> FriendClanControllers { get { return friendClanControllers; } }

        public List<HelpEntryUIController> RandomPlayerControllers { get { return randomPlayerControllers; } }

        #endregion

        #region Fields

        /// <summary>
        /// The list of friend and clan help controllers.
        /// </summary>
        private List<HelpEntryUIController> friendClanControllers = new List<HelpEntryUIController>();

        /// <summary>
        /// The list of random help controllers.
        /// </summary>
        private List<HelpEntryUIController> randomPlayerControllers = new List<HelpEntryUIController>();

        #endregion
        
        #region Fields
        
        /// <summary>
        /// Gets the help entry template.
        /// </summary>
        /// <value>The help request entry template.</value>
        private HelpEntryUIController template;
        
        /// <summary>
        /// The friend list request.
        /// </summary>
        private IFriendListRequest friendListRequest;

        /// <summary>
        /// The contact info request.
        /// </summary>
        private ContactInfoRequest infoRequest;

        /// <summary>
        /// Gets the help requests.
        /// </summary>
        /// <value>The help requests.</value>
        private Dictionary<string, List<SocialHelpManager.SocialHelpRequestEntry>> helpRequests;

        #endregion
    }
}
