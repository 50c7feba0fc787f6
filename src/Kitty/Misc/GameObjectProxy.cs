using UnityEngine;

namespace Kitty.Misc
{
    /// <summary>
    /// A component that stands in for content loaded at run time: Scrub removes the content baked under it (so that
    /// it is not saved with the scene) and returns whether there was any.
    /// </summary>
    public abstract class GameObjectProxy : MonoBehaviour
    {
        public abstract bool Scrub();
    }
}
