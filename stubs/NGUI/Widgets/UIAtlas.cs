// Stand-in for NGUI's UIAtlas: the sprite sheet a UISprite refers to; the game only passes references to it around.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
