/*
 * Gives each character visual a lazily found Animator, and collects the Animators of every such
 * visual under a root, whether active or not.
 */
#region

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

namespace Kitty.GameStates.World
{
    public class CharacterVisual : MonoBehaviour
    {
        #region Fields

        private Animator cachedAnimator;

        #endregion

        #region Public Properties

        /// <summary>
        /// The result is cached after the first hit. It looks on this object first, then in its
        /// children; while none is found, every get searches again.
        /// </summary>
        public Animator Animator
        {
            get
            {
                if (cachedAnimator == null)
                {
                    cachedAnimator = GetComponent<Animator>();
                    if (cachedAnimator == null)
                    {
                        cachedAnimator = GetComponentInChildren<Animator>();
                    }
                }

                return cachedAnimator;
            }
        }

        #endregion

        #region Public Methods

        public static IEnumerable<Animator> ChildAnimators(Transform root)
        {
            return root.GetComponentsInChildren<CharacterVisual>(true).Select(x => x.Animator).Where(x => x != null);
        }

        #endregion
    }
}
