using System.Collections.Generic;
using gs.data;

namespace gs.currency
{
    /// <summary>One currency of the wallet, kept in the player's state as a map {"balance": amount}.</summary>
    public class Currency
    {
        private const string BALANCE_KEY = "balance";

        private readonly IDictionary<string, object> data;

        public Currency(string type, IDictionary<string, object> data)
        {
            this.type = type;
            this.data = data;
        }

        public string type { get; private set; }

        public long balance
        {
            get { return Data.Opt<long>(data, BALANCE_KEY, 0L); }
            set { Data.Set(data, BALANCE_KEY, value); }
        }
    }
}
