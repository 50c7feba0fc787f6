namespace Kitty.Social
{
    /// <summary>
    /// What the clan window (ClanVH) shows: the player's own clan (ClanContentController) or another clan
    /// (ClanInfoContentController). InitContent and DisposeContent when the window switches to or from it;
    /// UpdateContent to redraw; Update every frame.
    /// </summary>
    public interface IClanContentController
    {
        void InitContent(ClanVH vh);

        void DisposeContent();

        void UpdateContent();

        void Update();
    }
}
