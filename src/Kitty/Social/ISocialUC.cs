namespace Kitty.Social
{
    /// <summary>
    /// The controller of one tab of the social hub (SocialVH): Init and Dispose with the hub; Show when its tab is
    /// selected and Hide when another is; Update every frame while shown; UpdateView to redraw.
    /// </summary>
    public interface ISocialUC
    {
        void Init(SocialVH vh);

        void Dispose();

        void Show();

        void Hide();

        void Update();

        void UpdateView();
    }
}
