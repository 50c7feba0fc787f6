/*
 * Holds two inspector-editable lists of fidget animation weights, one for idle and one for
 * idle-active. Each defaults to four entries with only the first nonzero. The getters return the
 * lists themselves, so a caller that edits a list changes this component's data.
 */
namespace Kitty.Misc
{
    using System.Collections.Generic;
    using UnityEngine;

    public class FidgetAnimationWeights : MonoBehaviour
    {
        /// <summary>
        /// Used as the first entry of both default lists; the other three entries are zero.
        /// </summary>
        public const int DEFAULT_FIDGET_ANIMATION_WEIGHT = 100;

        [SerializeField] private List<float> idleFidgetAnimationWeights =
            new List<float>() { DEFAULT_FIDGET_ANIMATION_WEIGHT, 0, 0, 0 };

        [SerializeField] private List<float> idleActiveFidgetAnimationWeights =
            new List<float>() { DEFAULT_FIDGET_ANIMATION_WEIGHT, 0, 0, 0 };

        /// <summary>
        /// Gets the idle fidget animation weight.
        /// </summary>
        public List<float> IdleFidgetAnimationWeights
        {
            get
            {
                return this.idleFidgetAnimationWeights;
            }
        }

        /// <summary>
        /// Gets the idle active fidget animation weight.
        /// </summary>
        public List<float> IdleActiveFidgetAnimationWeights
        {
            get
            {
                return this.idleActiveFidgetAnimationWeights;
            }
        }
    }
}
