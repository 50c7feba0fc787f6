// Stand-in for NGUI's UI2DSprite: a widget showing a Unity Sprite; it keeps the sprite and draws nothing.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
    [SerializeField] private Sprite mSprite;

    public Sprite sprite2D
    {
        get { return mSprite; }
        set { mSprite = value; }
    }
}
