namespace Kitty.Social
{
    /// <summary>
    /// The controller of one tab of the clan competition menu (CompetitionVH), as ISocialUC is for the social hub.
    /// HandlesTabClick is asked before the tab changes: returning true keeps the controller in charge, and
    /// targetTab is the tab to show instead.
    /// </summary>
    public interface ICompetitionUC
    {
        void Init(CompetitionVH competitionVH);

        void Dispose();

        void Show();

        void Hide();

        void Update();

        void UpdateView();

        bool HandlesTabClick(int tabIndex, ref int targetTab);
    }
}
