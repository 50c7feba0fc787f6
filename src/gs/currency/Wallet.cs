namespace gs.currency
{
    /// <summary>The player's currencies.</summary>
    public interface Wallet
    {
        /// <summary>The currency of that type, or null when the wallet has none.</summary>
        Currency getCurrency(string type);
    }
}
