/*
 * Combines three sub-models for the event: orders, prize track and commands. Each is built from
 * its own sub-dictionary of the saved state, found under the matching path constant. When a
 * sub-model raises ModelChanged, its handler writes that sub-model's State back into this model's
 * state under the same path, so the combined state stays in step. Dispose reverses the
 * construction by unsubscribing and disposing each sub-model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Kitty.DataModel;
using Kitty.Shindigs.Common.Commands;
using Kitty.Shindigs.Common.Orders;
using Kitty.Shindigs.Common.PrizeTrack;

namespace Kitty.Shindigs.Custom.Christmas2017
{
    public class Christmas2017Model : BaseModel, IDisposable
    {
        public const string ORDERS_PATH = "orders";
        public const string PRIZE_TRACK_PATH = "prizetrack";
        public const string COMMAND_PATH = "commands";
        /// <summary>
        /// Written into the orders and prize track definitions in the constructor so their
        /// analytics carry this event's id.
        /// </summary>
        public const string ANALYTICS_TRACKING_ID = "christmas2017";

        public ShindigOrdersModel OrdersModel { get; private set; }
        public PrizeTrackModel PrizeTrackModel { get; private set; }
        public ShindigsCommandModel CommandModel { get; private set; }

        #region Dispose and Clear
        /// <summary>
        /// Each sub-model is unsubscribed before it is disposed, so a late change event cannot
        /// write into this model's state. Nulling each property makes a second call to Dispose skip
        /// every branch.
        /// </summary>
        public void Dispose()
        {
            if (OrdersModel != null)
            {
                OrdersModel.ModelChanged -= OnOrdersModelChanged;
                OrdersModel.SafeDispose();
                OrdersModel = null;
            }

            if (PrizeTrackModel != null)
            {
                PrizeTrackModel.ModelChanged -= OnPrizeTrackModelChanged;
                PrizeTrackModel.SafeDispose();
                PrizeTrackModel = null;
            }

            if (CommandModel != null)
            {
                CommandModel.ModelChanged -= OnCommandModelChanged;
                CommandModel.SafeDispose();
                CommandModel = null;
            }
        }
        #endregion Dispose and Clear

        #region Constructor
        public Christmas2017Model(IDictionary<string, object> config, IDictionary<string, object> state, ShindigsCommandDef commandDef, PrizeTrackDef prizeTrackDef, ShindigOrdersDef shindigOrdersDef, string energyItemId)
        {
            // A null state is replaced by a fresh empty object, so stateData always refers to a
            // dictionary that SetStateProperty can write into.
            stateData = state ?? (Dictionary<string, object>)Data.Obj();

            // Configure Orders 
            OrdersModel = new ShindigOrdersModel(shindigOrdersDef, Data.Opt(state, ORDERS_PATH, (IDictionary<string, object>)null), energyItemId);
            // The handler is attached only after the sub-model is built, so changes made while it
            // loads its own state are not copied back.
            OrdersModel.ModelChanged += OnOrdersModelChanged;

            // Configure Prize Track
            PrizeTrackModel = new PrizeTrackModel(prizeTrackDef, Data.Opt(state, PRIZE_TRACK_PATH, (IDictionary<string, object>)null));
            PrizeTrackModel.ModelChanged += OnPrizeTrackModelChanged;

            // The argument order here is state first, then definition, unlike the other two
            // sub-models.
            CommandModel = new ShindigsCommandModel(Data.Opt(state, COMMAND_PATH, (IDictionary<string, object>)null), commandDef);
            CommandModel.ModelChanged += OnCommandModelChanged;

            // Runs after all three sub-models exist, tagging the definitions that the models
            // expose.
            OrdersModel.Def.AnalyticsTrackingId = ANALYTICS_TRACKING_ID;
            PrizeTrackModel.Def.AnalyticsTrackingId = ANALYTICS_TRACKING_ID;
        }
        #endregion Constructor

        #region Private
        /// <summary>
        /// Copies the orders state under "orders". The predicate passed along is true when that
        /// state has no entries.
        /// </summary>
        private void OnOrdersModelChanged(object sender, EventArgs e)
        {
            SetStateProperty(ORDERS_PATH, OrdersModel.State, x => !x.Any());
        }

        /// <summary>
        /// Same as the orders handler, for the prize track state under "prizetrack".
        /// </summary>
        private void OnPrizeTrackModelChanged(object sender, EventArgs e)
        {
            SetStateProperty(PRIZE_TRACK_PATH, PrizeTrackModel.State, x => !x.Any());
        }

        /// <summary>
        /// Same as the orders handler, for the command state under "commands".
        /// </summary>
        private void OnCommandModelChanged(object sender, EventArgs e)
        {
            SetStateProperty(COMMAND_PATH, CommandModel.State, x => !x.Any());
        }
        #endregion Private
    }
}
