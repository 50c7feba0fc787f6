namespace Kitty.Social
{
    /// <summary>Gets a badge's count when it changes (SocialNotificationCenter.Register).</summary>
    public interface ISocialNotificationListener
    {
        void OnNotificationUpdate(SocialNotificationType type, int value);
    }
}
