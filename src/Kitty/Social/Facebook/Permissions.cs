namespace Kitty.Social.Facebook
{
    /// <summary>The Facebook permissions the game asks for.</summary>
    public static class Permissions
    {
        /// <summary>Asked at login: the player's profile and their friends who play the game.</summary>
        public static readonly string[] LoginPermissions = { "public_profile", "user_friends" };
    }
}
