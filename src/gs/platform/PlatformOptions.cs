namespace gs.platform
{
    /// <summary>Names of the app stores, as the descriptor's "store" value gives them to the server.</summary>
    public static class PlatformOptions
    {
        public enum STORE
        {
            GOOGLE_PLAY,
            APPLE_APP_STORE,
        }

        public static string GetStore(STORE store)
        {
            switch (store)
            {
                case STORE.APPLE_APP_STORE:
                    return "apple";
                default:
                    return "google";
            }
        }
    }
}
