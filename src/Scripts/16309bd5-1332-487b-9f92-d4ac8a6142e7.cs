namespace Kitty.CRM
{
    /// <summary>
    /// <para>
    /// An object that is responsible for reporting the current state of flags to the CRM.
    /// </para>
    /// </summary>
    public interface ICrmAccountFlagReporter
    {
        /// <summary>
        /// <para>
        /// The state of the flags to be reported to the CRM.
        /// </para>
        /// </summary>
        System.Object FlagState { get; }

        /// <summary>
        /// <para>
        /// Notified when the CRM has updated the flags that it wishes to pose to the user.
        /// </para>
        /// </summary>
        event System.EventHandler<CrmAccountFlagChangedEventArgs> CrmAccountFlagChanged;

        /// <summary>
        /// <para>
        /// Initializes the reporter.
        /// </para>
        /// </summary>
        void Init();
    }
}
