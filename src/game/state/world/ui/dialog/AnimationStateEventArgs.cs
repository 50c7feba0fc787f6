/*
 * Carries an animator state notification as EventArgs: the Animator, its AnimatorStateInfo and
 * layer index, all assigned in the constructor and read-only from outside.
 */
using System;
using UnityEngine;

namespace Kitty.Events
{
    public class AnimationStateEventArgs : EventArgs
    {
        public AnimationStateEventArgs(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            Animator = animator;
            AnimatorStateInfo = animatorStateInfo;
            LayerIndex = layerIndex;
        }

        public Animator Animator { get; private set; }

        public AnimatorStateInfo AnimatorStateInfo { get; private set; }

        public int LayerIndex { get; private set; }

    }
}
