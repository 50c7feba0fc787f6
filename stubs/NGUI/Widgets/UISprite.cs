// Stand-in for NGUI's UISprite: a sprite widget naming a sprite in an atlas; nothing is drawn.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    /// <summary>The atlas (kept as an Object: see NGUITools.ComponentOf).</summary>
    [SerializeField] private Object mAtlas;
    [SerializeField] private string mSpriteName;

    public UIAtlas atlas
    {
        get { return NGUITools.ComponentOf<UIAtlas>(mAtlas); }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }
}
