/*
 * Holds the score label, the target transform that reward doobers fly to, and a hit-reaction clip
 * that it plays by name on an Animation component.
 */
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;
using TMPro;

namespace Kitty.Social.Competitions
{
    public class TaskRewardDooberReceiver : MonoBehaviour, IDooberReceiver
    {
        [SerializeField]
        private TextMeshPro scoreLabel;
        [SerializeField]
        private Transform dooberDestination;
        [SerializeField]
        private Animation animator;
        [SerializeField]
        private AnimationClip hitReactAnim;

        public Transform DooberDestination { get { return dooberDestination; } }

        public void PlayHitReact()
        {
            // Plays by clip name, so hitReactAnim must be a clip added to animator.
            animator.Play(hitReactAnim.name);
        }

        public void PrepareToReceiveDoober()
        {

        }
    }
}
