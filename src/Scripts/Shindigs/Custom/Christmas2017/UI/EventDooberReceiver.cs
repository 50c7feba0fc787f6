/*
 * Target for event doobers. PrepareToReceiveDoober plays the anticipation clip, PlayHitReact plays
 * the hit clip and the particle effect, and DooberDestination is the transform that doobers tween
 * to. Both clip names must match clips on hitAnimation.
 */
using Kitty.GameStates.WorldViewer.UI;
using Kitty.Utils;

using UnityEngine;

namespace Kitty.Shindigs.Custom.Christmas2017.UI
{
    public class EventDooberReceiver : MonoBehaviour, IDooberReceiver
    {
        [SerializeField]
        private Transform mousePointTweenTarget;
        [SerializeField]
        private ParticleSystem hitFX;
        [SerializeField]
        private Animation hitAnimation;

        [SerializeField]
        private string anticipationClipName;
        [SerializeField]
        private string hitClipName;

        public void PrepareToReceiveDoober()
        {
            hitAnimation.Play(anticipationClipName);
        }

        public void PlayHitReact()
        {
            hitAnimation.Play(hitClipName);
            hitFX.Play();
        }

        public Transform DooberDestination { get { return mousePointTweenTarget; } }
    }
}
