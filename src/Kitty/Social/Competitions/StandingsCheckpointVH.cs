using TMPro;
using UnityEngine;

namespace Kitty.Social.Competitions
{
    /// <summary>A mile marker along a clan's track in the standings: the score it stands for.</summary>
    public class StandingsCheckpointVH : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro scoreLabel;

        public int Score { get; private set; }

        public void SetScore(int score)
        {
            Score = score;
            if (scoreLabel != null)
            {
                scoreLabel.text = score.ToString();
            }
        }
    }
}
