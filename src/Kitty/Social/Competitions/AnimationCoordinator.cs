using System;
using UnityEngine;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// Plays one of its Animation's clips by name and calls back when it has finished (checked each frame). A
    /// clip the Animation does not have finishes at once (on the next frame). Playing another clip drops the
    /// pending callback of the previous one.
    /// </summary>
    public class AnimationCoordinator : MonoBehaviour
    {
        [SerializeField]
        private Animation targetAnimation;

        private string playing;
        private Action onComplete;

        public void Play(string animName, Action onComplete)
        {
            playing = animName;
            this.onComplete = onComplete;
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            if (targetAnimation != null && targetAnimation.GetClip(animName) != null)
            {
                targetAnimation.Play(animName);
            }
        }

        private void Update()
        {
            if (playing == null || (targetAnimation != null && targetAnimation.IsPlaying(playing)))
            {
                return;
            }
            Action callback = onComplete;
            playing = null;
            onComplete = null;
            if (callback != null)
            {
                callback();
            }
        }
    }
}
