// Stand-in for NGUI's NGUIText: only its text alignment enum, which labels use.
public static class NGUIText
{
    public enum Alignment
    {
        Automatic,
        Left,
        Center,
        Right,
        Justified
    }
}
