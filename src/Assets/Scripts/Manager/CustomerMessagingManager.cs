using Kitty.CustomerMessaging;
using Kitty.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using gs.log;

namespace Kitty.Managers
{
    // Manages checking when a message should trigger and persistant model definitions
    public static class CustomerMessagingManager
    {
        #region Private/Protected Members

        private static Logger logger = gs.LoggerFactory.GetLogger("Kitty.Managers.CustomerMessagingManager");

        /// <summary>
        /// State key for the time any message was last viewed. All messages share it for the global
        /// cooldown.
        /// </summary>
        private const string LAST_VIEWED_MESSAGE_TIMESTAMP = "lvmt";

        private static IDictionary<string, CustomerMessageDef> customerMessageDefMap = new Dictionary<string, CustomerMessageDef>();
        private static IDictionary<string, CustomerMessageModel> customerMessageModelMap = new Dictionary<string, CustomerMessageModel>();

        #endregion

        #region Public Members
        // Triggers for customer messaging.
        public const string CMM_TRIGGER_GAME_IDLE = "game-idle";

        public const string EVALUATOR_TYPE_NONE = "none";
        public const string EVALUATOR_TYPE_STATE_EXPR = "state-expr";
        public const string EVALUATOR_TYPE_FACEBOOK = "fb";


        /// <summary>
        /// Maps a def's EvaluatorId to the evaluator class. Activator.CreateInstance passes the
        /// model, so each type needs a constructor taking a CustomerMessageModel.
        /// </summary>
        public static Dictionary<string, Type> EvaulatorTypeMap = new Dictionary<string, Type>
        {
            { EVALUATOR_TYPE_NONE, null },
            { EVALUATOR_TYPE_STATE_EXPR, typeof(CMEvaluatorStateExpr) },
            { EVALUATOR_TYPE_FACEBOOK, typeof(CMEvaluatorFacebook) },
        };

        // Loads the definitions for customer messages.
        public static void LoadDefs()
        {
            // Clearing allows a reload without duplicate-key throws from Add. If the config is
            // missing, only an error is logged. The map stays empty, so GetActiveMessageModel
            // returns null.
            customerMessageDefMap.Clear();
            var defData = Data.Opt<Dictionary<string, object>>(KittyDataManager.Config, "customermessages", null);

            if (defData != null)
            {
                foreach (var key in defData.Keys)
                {
                    CustomerMessageDef definition = new CustomerMessageDef(key);
                    customerMessageDefMap.Add(key, definition);
                }
            }
            else
            {
                logger.Error("Could not load CustomerMessageDef map at '{0}'!", "customermessages");
            }
        }

        // Loads the state information for customer messages.
        public static void LoadModels()
        {
            // Clearing allows a reload without duplicate-key throws. The timestamp below goes into
            // the backing field, not the property, so loading never writes state. A missing value
            // reads as 0.
            customerMessageModelMap.Clear();

            // Load last viewed message timestamp
            cachedLastViewedMessageTimestamp = Data.Opt<long>(KittyDataManager.State, string.Format("{0}.{1}", "customermessages", LAST_VIEWED_MESSAGE_TIMESTAMP), 0);

            var stateData = Data.Opt<Dictionary<string, object>>(KittyDataManager.State, FullEntryPath, null);

            if (stateData != null)
            {
                foreach (var key in stateData)
                {
                    // An entry whose value is not a dictionary reaches the model as null through
                    // the "as" cast.
                    CustomerMessageModel model = new CustomerMessageModel(key.Key, key.Value as IDictionary<string, object>);
                    customerMessageModelMap.Add(key.Key, model);
                }
            }
            else
            {
                // Writes an empty entries dictionary so that CreateModel has a parent to set new
                // entries under.
                Data.Set(KittyDataManager.State, FullEntryPath, new Dictionary<string, object>());
            }
        }

        public static void Dispose()
        {
            customerMessageDefMap.Clear();
            customerMessageModelMap.Clear();
        }

        // Checks to see if a customer message should trigger.
        public static CustomerMessageModel GetActiveMessageModel(string trigger = null)
        {
            // Get all customer messages with a matching trigger.
            List<CustomerMessageDef> messages = customerMessageDefMap.Values.Where(x =>
                x.Enabled &&
                (trigger == null || x.Trigger == trigger)).ToList();

            // A null trigger matches every enabled message.
            if (messages.Count == 0)
            {
                return null;
            }

            // Sort the remaining messages by priority.
            messages.Sort((x, y) => x.Priority.CompareTo(y.Priority));

            // Check each message to see if it's time to trigger.
            for (int i = 0; i < messages.Count; ++i)
            {
                // Messages are tried in ascending Priority, and the first one to pass every check
                // is returned. List.Sort is unstable, so messages with equal priority have no
                // fixed order.
                CustomerMessageDef messageDef = messages[i];

                // Check player's level first.
                if (PlayerModel.Instance.Level < messageDef.ActivateLevel)
                {
                    continue;
                }

                // Check if the related quest for this message is done.
                if (!string.IsNullOrEmpty(messageDef.ActivateQuestId) &&
                    (KittyQuestManager.GetQuestState(messageDef.ActivateQuestId) < messageDef.ActivateQuestPhase))
                {
                    continue;
                }

                // The first time a message passes the level and quest checks, a blank state entry
                // is written for it, whether or not it is then shown.
                CustomerMessageModel model = GetOrCreateModel(messageDef.Id);

                // Check if the message is past its maximum view count or cooldown.
                if (model.Def.MaxViews != -1 && model.CurrentViews >= model.Def.MaxViews)
                {
                    continue;
                }

                // A MaxViews of -1 above means views are unlimited. Cooldown example: viewed at
                // 1000, now 1030 and CooldownTime 60 gives 30 < 60, so the message is skipped.
                if (ServerTimestampManager.NowLocalTimestamp - model.LastViewedTimestamp < model.Def.CooldownTime)
                {
                    continue;
                }

                // Check if any message trigger's across the game are on cooldown.
                if (ServerTimestampManager.NowLocalTimestamp - LastViewedMessageTimestamp < model.Def.GlobalCooldownTime)
                {
                    // The timestamp is shared by all messages, but each message uses its own
                    // GlobalCooldownTime as the window.
                    continue;
                }

                // Check if the message meets its evaluation criteria.
                if (!MessageMeetsCustomEvaluator(model))
                {
                    continue;
                }

                // Return this message to be displayed!
                return model;
            }

            return null;
        }

        // Get the message definition given its ID.
        public static CustomerMessageDef GetDef(string id)
        {
            CustomerMessageDef customerMessageDef;

            if (customerMessageDefMap.TryGetValue(id, out customerMessageDef))
            {
                return customerMessageDef;
            }

            return null;
        }

        // Get the model data given its ID.
        public static CustomerMessageModel GetModel(string id)
        {
            CustomerMessageModel model;

            if (customerMessageModelMap.TryGetValue(id, out model))
            {
                return model;
            }

            return null;
        }

        // Get the model data given its ID, or create a new one if none exists already.
        public static CustomerMessageModel GetOrCreateModel(string id)
        {
            var model = GetModel(id);

            if (model == null)
            {
                model = CreateModel(id);
            }

            return model;
        }

        // Create a new model.
        public static CustomerMessageModel CreateModel(string id)
        {
            // Grab the model if it already exists.
            var model = GetModel(id);

            // Returning the existing model means the Add below never meets a duplicate id.
            if (model != null)
            {
                logger.Warn("Model with id '{0}' already exists.", id);
                return model;
            }

            CustomerMessageDef def = GetDef(id);

            // With no def, this returns null, and GetOrCreateModel passes that null on.
            if (def == null)
            {
                logger.Error("Can't create model because def is missing for {0}", id);
                return null;
            }

            // Create a new set of blank save state data.
            var stateData = CustomerMessageModel.CreateInitialStateData(0, 0);

            // Create the new model.
            model = new CustomerMessageModel(id, stateData);
            // The model is registered in the map before its state is written under
            // "customermessages.entries.<id>".
            customerMessageModelMap.Add(model.Id, model);

            // Add the new state data to the  KittyDataManager state object.
            Data.Set(KittyDataManager.State, string.Format("{0}.{1}", FullEntryPath, model.Id), stateData);

            return model;
        }

        // Mark the message as having been viewed.
        public static void MarkMessageAsViewed(CustomerMessageModel model)
        {
            if (model == null)
            {
                logger.Error("Message model was null!");
                return;
            }

            // Mark the time the message was last seen.
            LastViewedMessageTimestamp = ServerTimestampManager.NowTimestamp;
            // The global and per-message timestamps get the same value. The global setter persists
            // only when the value changes.
            model.LastViewedTimestamp = LastViewedMessageTimestamp;

            // Increase the current view count.
            model.CurrentViews += 1;
        }

        // Evaluates a message to see if it's criteria has been met.
        public static bool MessageMeetsCustomEvaluator(CustomerMessageModel model)
        {
            // This requirement is set to none if the customer message is not contingent on anything.
            if (string.IsNullOrEmpty(model.Def.EvaluatorId))
            {
                return true;
            }

            // Early out if the evaluator isn't known or has no type.
            if (!EvaulatorTypeMap.ContainsKey(model.Def.EvaluatorId) || EvaulatorTypeMap[model.Def.EvaluatorId] == null)
            {
                // Unknown ids fail here, and so do ids mapped to null, such as "none". Only an
                // empty EvaluatorId passes unconditionally.
                return false;
            }

            // Create an instance of the evaluator to see if is met.
            BaseCMEvaluator evaluator = (BaseCMEvaluator)Activator.CreateInstance(EvaulatorTypeMap[model.Def.EvaluatorId], model);

            // CreateInstance throws if the type has no constructor that accepts the model.
            return evaluator != null && evaluator.Evaluate();
        }

        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// Always resolves to "customermessages.entries".
        /// </summary>
        private static string FullEntryPath
        {
            get
            {
                return string.Format("{0}.{1}", "customermessages", "entries");
            }
        }

        #endregion

        #region Persisted state

        public static long LastViewedMessageTimestamp
        {
            get
            {
                return cachedLastViewedMessageTimestamp;
            }
            set
            {
                // Skipping unchanged values means repeated assignments do not rewrite state.
                if (value == cachedLastViewedMessageTimestamp)
                {
                    return;
                }
                cachedLastViewedMessageTimestamp = value;
                Data.Set(KittyDataManager.State, string.Format("{0}.{1}", "customermessages", LAST_VIEWED_MESSAGE_TIMESTAMP), cachedLastViewedMessageTimestamp);
            }
        }

        private static long cachedLastViewedMessageTimestamp = 0;

        #endregion
    }
}
