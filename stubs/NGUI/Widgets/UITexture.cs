// Stand-in for NGUI's UITexture: a widget showing a texture; it keeps the texture and draws nothing.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;

    public virtual Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }
}
