/*
 * Exposes currencies backed by saved state and, on startup, tops them up from configuration.
 * OnStartup first runs the state wallet's own startup. It then creates each currency listed in the
 * startup info's "currencies" object whose type the wallet does not already hold, so currencies
 * already present are kept as they are. getCurrency just forwards to the inner wallet.
 */
using System.Collections.Generic;
using System.Linq;

using gs;
using gs.currency;
using gs.data;
using gs.di;
using gs.environment;
using gs.log;
using gs.state;

namespace Kitty.Currency {
  public class DefaultWallet : Wallet, Lifecycle {
    private static readonly Logger logger = LoggerFactory.GetLogger<DefaultWallet>();

    private readonly InternalWallet internalWallet;

    public DefaultWallet(Environment environment, StateManager stateManager) {
      internalWallet = new InternalWallet(environment, stateManager);
    }

    public void OnStartup() {
      internalWallet.OnStartup();
      internalWallet.AddMissingCurrencies();
    }

    public gs.currency.Currency getCurrency(string type) {
      return internalWallet.getCurrency(type);
    }

    private class InternalWallet : StateWallet  {
      private readonly IDictionary<string, object> currencyConfig;
      public InternalWallet(Environment environment, StateManager stateManager)
      : base(environment, stateManager) {
        // Falls back to an empty object, so with no "currencies" entry nothing is added.
        currencyConfig = environment.StartupInfo.Opt("currencies", Data.Obj());
        logger.Info("Currency config: " + JSON.Stringify(currencyConfig));
      }

      public void AddMissingCurrencies() {
        // ToArray fixes the list of missing keys before the loop adds any of them to currencies.
        foreach (var kvp in currencyConfig.Where((kvp) => !currencies.ContainsKey(kvp.Key)).ToArray()) {
          currencies.Add(kvp.Key, createCurrency(kvp.Key, kvp.Value as IDictionary<string, object>));
          logger.Info("Added missing currency of type {0}", kvp.Key);
        }
      }
    }
  }
}
