using Kitty.UI.State;
using UnityEngine;

namespace Kitty.Social.Competitions
{
    /// <summary>A checkpoint's gift along the player's clan's track: closed until the clan's score reaches it ("Locked" / "Reached").</summary>
    public class ClanStandingsGiftVH : MonoBehaviour
    {
        private const string LOCKED_STATE = "Locked";
        private const string REACHED_STATE = "Reached";

        [SerializeField]
        private UIStateController stateController;

        public int Score { get; private set; }

        public void UpdateView(int score, bool reached)
        {
            Score = score;
            if (stateController != null)
            {
                stateController.ChangeState(reached ? REACHED_STATE : LOCKED_STATE);
            }
        }
    }
}
