/*
 * Holds two loading-screen icons and switches between them so exactly one is active: the special
 * icon when show is true, the normal one otherwise.
 */
using Core;
using UnityEngine;

namespace Kitty.GameStates.Loading
{
    public class LoadingContainer : BaseGameStateContainer
    {
        [SerializeField]
        private GameObject normalGameIcon;
        [SerializeField]
        private GameObject specialGameIcon;

        public LoadingContainer()
            : base()
        {

        }

        public void ShowSpecialGameIcon(bool show)
        {
            normalGameIcon.SetActive(!show);
            specialGameIcon.SetActive(show);
        }
    }
}
