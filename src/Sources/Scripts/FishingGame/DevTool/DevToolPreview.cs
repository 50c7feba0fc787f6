/*
 * An empty MonoBehaviour component with no fields or behavior of its own.
 */
namespace  Kitty.Fishing.DevEditor
{
    using UnityEngine;

    public class DevToolPreview : MonoBehaviour
    {
    }
}
