/*
 * Scrolls a renderer's main texture sideways by adding each movement to a running texture offset.
 */
using UnityEngine;

namespace Kitty.ScrollGame
{
  public class SGRendererScroller : MonoBehaviour
  {
    const float BASE_SCROLL_MOD = 0.1f;

    [SerializeField] Renderer renderer;

    float offset = 0;

    [SerializeField] float scrollSpeedMod = 1.0f;

    public void UpdateScroll(float moveAmount)
    {
      // A movement of 5 with a modifier of 1 adds 0.5 to the offset.
      offset += moveAmount * BASE_SCROLL_MOD * scrollSpeedMod;
      renderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
    }
  }
}
