/*
 * Positions and sizes a sprite circle, making its width twice the given radius and placing it 0.1
 * above the given point.
 */
using UnityEngine;

namespace Kitty.ScrollGame
{
  public class SGRadiusIndicator : MonoBehaviour, IRadiusIndicator
  {
    [SerializeField] SpriteRenderer sprite;

    public bool Active { set { sprite.gameObject.SetActive(value); } }

    public float Radius
    {
      set
      {
        // Scale is reset first so the bounds give the unscaled width; radius 3 on a sprite 2 wide
        // gives a scale of 3 on x and y.
        sprite.transform.localScale = Vector3.one;

        float diam = value * 2;
        Bounds bounds = sprite.bounds;
        sprite.transform.localScale = new Vector3(diam / bounds.size.x, diam / bounds.size.x, 1f);
      }
    }

    public Vector3 Position { set { sprite.transform.position = value + new Vector3(0.0f, 0.1f, 0.0f); } }
  }
}
