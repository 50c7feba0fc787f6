/*
 * Shows a one-time low-storage warning when the gs client raises OnStorageLow. Only one monitor
 * exists at a time, held in a static field. BeginMonitoring throws while that field is set and
 * StopMonitoring disposes and clears it, so a new monitor needs StopMonitoring first.
 */
using System;

using gs;

using Kitty.UI.Errors;
using Kitty.UI.Popup;

namespace Kitty.State
{
    public class LowStorageMonitor : IDisposable
    {
        private const string PRIMARY_ERROR_TEXT = "warn-lowstorage-primary";

        private gs.Client client;
        private readonly Func<ErrorHandlingUI> errorUIProvider;

        private static LowStorageMonitor instance;

        public LowStorageMonitor(gs.Client client, Func<ErrorHandlingUI> errorUIProvider)
        {
            this.client = client;
            this.errorUIProvider = errorUIProvider;

            client.OnStorageLow += this.OnStorageLow;
        }
        public static LowStorageMonitor BeginMonitoring(gs.Client client, Func<ErrorHandlingUI> errorUIProvider)
        {
            if (instance != null) throw new InvalidOperationException("LowStorageMonitor is already monitoring");

            instance = new LowStorageMonitor(client, errorUIProvider);

            return instance;
        }

        public static void StopMonitoring()
        {
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }

        public void Dispose()
        {
            // The null check makes repeated Dispose calls harmless.
            if (this.client != null)
            {
                this.client.OnStorageLow -= this.OnStorageLow;
                this.client = null;
            }
        }
        private void OnStorageLow(object sender, EventArgs e)
        {
            // Unsubscribes first so the warning appears at most once per monitor. The UI comes
            // from the caller's factory, destroys its own object once hidden and hides when
            // clicked.
            this.client.OnStorageLow -= this.OnStorageLow;
            ErrorHandlingUI errorUI = this.errorUIProvider();

            errorUI.Reset();
            errorUI.Style = ErrorHandlingUI.StyleType.Large;
            errorUI.PrimaryText = Utils.LocalizationUtils.Get(PRIMARY_ERROR_TEXT);

            errorUI.AddHideCompleteListener((_) =>
            {
                UnityEngine.Object.Destroy(errorUI.gameObject);
            });

            errorUI.Clicked += errorUI.Hide;

            errorUI.Show();

        }
    }
}
