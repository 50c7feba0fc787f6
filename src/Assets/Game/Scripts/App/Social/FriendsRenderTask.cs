using System;
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using Kitty.GameStates.World.UI.Social.Friends;
using Kitty.Social.Contacts;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// Encapsulates all of the logic for loading friends list and extra data and
    /// spawning friend list entry objects.
    /// </summary>
    public class FriendsRenderTask : AsyncTask, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Create a FriendsRenderTask with the FriendEntryUIController-prefab-like template to
        /// be used when instantiating friend entries.
        /// </summary>
        /// <param name="template">The template to use to instantiate FriendEntryUIControllers.</param>
        public FriendsRenderTask(FriendEntryUIController template) : base(null)
        {
            this.template = template;

            // Clones made from the template also start inactive, because Instantiate copies the
            // active flag.
            if (template != null)
            {
                // Hide template so we don't actually render it
                template.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the error result.  Will only be set if the task error'd.
        /// </summary>
        /// <value>The friends list request API error.</value>
        public APIError ErrorResult { get; private set; }

        /// <summary>
        /// Gets the FriendEntryUICOntroller instances that were loaded and initialized by the task.
        /// </summary>
        /// <value>An array of FriendEntryUIController objects.</value>
        public FriendEntryUIController[] Controllers { get; private set; }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Forcibly dispose of the task and all references to it, allowing for clean GC later.
        /// </summary>
        public void Dispose()
        {
            // Make sure we don't keep a refernce to the template
            this.template = null;
            
            // Unsubscribing keeps a request that finishes after disposal from calling back into
            // this task and rebuilding Controllers.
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

            // The null filter skips entries Unity has already destroyed. Each object is
            // deactivated first because Destroy only takes effect at the end of the frame, and the
            // entry would otherwise stay visible until then.
            if (this.Controllers != null)
            {
                // Go through all of the controllers and destroy them
                foreach (FriendEntryUIController controller in this.Controllers.Where(x => x != null))
                {
                    // First, deactivate controller object
                    controller.gameObject.SetActive(false);

                    // Next, destroy the game object
                    UnityEngine.Object.Destroy(controller.gameObject);
                }
                this.Controllers = null;
            }
        }
        
        #endregion

        #region AsyncTask

        /// <summary>
        /// Starts the render task. Immediately sets up friends list request and tells it to start.
        /// </summary>
        public override void StartTask()
        {
            // Setup the friends request task but don't start it
            this.friendListRequest = ContactsManager.CreateGetFriendsListRequest(/* autoStart */ false);

            // Listen for friends request to finish and start it
            this.friendListRequest.TaskCompleted += this.OnFriendsListRequestComplete;
            // Handlers are attached before StartTask, which is why the request is created with
            // autoStart false. A request finishing during StartTask is still caught.
            this.friendListRequest.TaskError += this.OnFriendsListRequestError;
            this.friendListRequest.StartTask();
        }

        #endregion

        #region Event Listeners

        /// <summary>
        /// Handles successful completion of the friends list request.
        /// Starts the info request to get more information about the user's friends.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnFriendsListRequestComplete(IAsyncTask task)
        {
            // Next, get extra information about the friends
            ICollection<Contact> friends = this.friendListRequest.Friends.ToList();
            // Works on a snapshot of Friends taken by ToList, so later changes to that collection
            // do not affect this request.
            this.infoRequest = ContactsManager.CreateGetContactInfoRequest(friends, /* autoStart */ false);

            // Listen for friends request to finish and start it
            this.infoRequest.TaskCompleted += this.OnInfoRequestComplete;
            this.infoRequest.TaskError += this.OnInfoRequestError;
            this.infoRequest.StartTask();
        }
        
        /// <summary>
        /// Handles error completion of the friends request.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnFriendsListRequestError(IAsyncTask task)
        {
            // ErrorResult is set before Error() so handlers notified by it can read the failure.
            this.ErrorResult = this.friendListRequest.ErrorResult;
            this.Error();
        }
        
        /// <summary>
        /// Handles successful completion of the info request.
        /// Uses contacts and their extra info to instantiate and initialize controllers.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnInfoRequestComplete(IAsyncTask task)
        {
            // Instantiate / initialize the views for the list UI
            this.Controllers =
                (from c in infoRequest.Results.Keys                     // Create an entity for each pair
                 orderby c.Info.PlayerInfo.PlayerLevel descending,      // Order by level
                         c.Info.PlayerInfo.CityName ascending           // Then sort by city name
                 select InstantiateFriendEntryController(c)).ToArray(); // Create controller objects
            
            // Controllers is sorted by level descending, with ties broken by city name ascending.
            // For example, (12,"B"), (12,"A"), (9,"C") become A, B, C. It is assigned before
            // Complete so completion handlers see it.
            this.Complete();
        }
        
        /// <summary>
        /// Handles error completion of the info request.
        /// </summary>
        /// <param name="task">Task.</param>
        private void OnInfoRequestError(IAsyncTask task)
        {
            this.ErrorResult = this.infoRequest.ErrorResult;
            this.Error();
        }

        #endregion
        
        #region Private Methods
        
        /// <summary>
        /// The clone is created at the root with no parent; the caller attaches it to a list.
        /// </summary>
        private FriendEntryUIController InstantiateFriendEntryController(Contact contact)
        {
            GameObject           go         = UnityEngine.GameObject.Instantiate(this.template.gameObject) as GameObject;
            FriendEntryUIController controller = go.GetComponent<FriendEntryUIController> ();
            controller.Initialize (contact);
            return controller;
        }
        
        #endregion

        #region Fields
        
        /// <summary>
        /// Gets the FriendEntryUIController template.
        /// </summary>
        /// <value>The friend entry UI controller template.</value>
        private FriendEntryUIController template;
        
        /// <summary>
        /// The friend list request.
        /// </summary>
        private IFriendListRequest friendListRequest;

        /// <summary>
        /// The contact info request.
        /// </summary>
        private ContactInfoRequest infoRequest;

        #endregion
    }
}
