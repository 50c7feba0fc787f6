using System.Collections.Generic;
using gs.data;
using gs.di;
using gs.state;

namespace gs.currency
{
    /// <summary>
    /// A wallet kept in the player's state: each currency is the map at state path "currencies.&lt;type&gt;"
    /// ({"balance": amount}). OnStartup makes a Currency for each one found there; createCurrency adds one.
    /// </summary>
    public class StateWallet : Wallet, Lifecycle
    {
        private const string STATE_PATH = "currencies";

        private readonly StateManager stateManager;

        protected readonly IDictionary<string, Currency> currencies = new Dictionary<string, Currency>();

        public StateWallet(gs.environment.Environment environment, StateManager stateManager)
        {
            this.stateManager = stateManager;
        }

        public virtual void OnStartup()
        {
            currencies.Clear();
            IDictionary<string, object> saved = Data.Opt<IDictionary<string, object>>(stateManager.State, STATE_PATH, null);
            if (saved == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> kvp in saved)
            {
                IDictionary<string, object> currencyData = kvp.Value as IDictionary<string, object>;
                if (currencyData != null)
                {
                    currencies[kvp.Key] = new Currency(kvp.Key, currencyData);
                }
            }
        }

        public Currency getCurrency(string type)
        {
            Currency currency;
            return currencies.TryGetValue(type, out currency) ? currency : null;
        }

        /// <summary>
        /// A currency of that type with its map in the state (made with balance 0 when missing); config is the
        /// currency's entry in the descriptor's "currencies" (no setting of it is read yet).
        /// </summary>
        protected Currency createCurrency(string type, IDictionary<string, object> config)
        {
            IDictionary<string, object> currencyData = Data.GetOSD<IDictionary<string, object>>(
                stateManager.State, STATE_PATH + "." + type, Data.Obj("balance", 0L));
            return new Currency(type, currencyData);
        }
    }
}
