/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Core
{
public class RendererLayer : MonoBehaviour
{
}
}
