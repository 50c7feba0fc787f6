/*
 * Relays a state client's events once. It subscribes to the client's exception, change and
 * full-update events; on the first relevant one it detaches from the client and re-raises that
 * event as its own. Exceptions count only when their code is in MONITORED_ERROR_CODES; other codes
 * are ignored and the subscription stays in place. Dispose detaches without raising anything.
 */
using System;
using System.Linq;

using gs;

namespace Kitty.State {
  public class StateBranchingMonitor : IDisposable {
    /// <summary>
    /// The empty delegates let the handlers raise these events even when nothing has subscribed.
    /// </summary>
    public event EventHandler ExceptionOccurred = delegate {};
    public event EventHandler StateUpdated = delegate {};
    public event EventHandler FullStateUpdateRequested = delegate {};

    private Client client;

    private static readonly int[] MONITORED_ERROR_CODES = {
      StateExceptionCodes.STATE_BRANCHING
    };

    public StateBranchingMonitor(Client client) {
      this.client = client;
      client.OnStateException += OnStateException;
      client.OnStateChange += OnStateUpdate;
      client.OnStateFullUpdateRequested += OnFullUpdateRequested;
    }

    public void Dispose() {
      FreeClientReference();
    }

    private void FreeClientReference() {
      if (client != null) {
        client.OnStateException -= OnStateException;
        client.OnStateChange -= OnStateUpdate;
        client.OnStateFullUpdateRequested -= OnFullUpdateRequested;
        client = null;
      }
    }

    private void OnStateException(object sender, EventArgs e) {
      StateExceptionArgs args = e as StateExceptionArgs;
      if (args != null && MONITORED_ERROR_CODES.Contains(args.ErrorCode)) {
        // Detaching before raising means no later client events reach subscribers.
        FreeClientReference();
        ExceptionOccurred(this, e);
      }
    }

    private void OnStateUpdate(object sender, EventArgs e) {
      FreeClientReference();
      StateUpdated(this, e);
    }

    private void OnFullUpdateRequested(object sender, EventArgs e) {
      FreeClientReference();
      FullStateUpdateRequested(this, e);
    }
  }
}
