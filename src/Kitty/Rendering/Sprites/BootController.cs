namespace Kitty.Rendering.Sprites
{
    /// <summary>The boot's profiling: the name of the session profiler's samples taken while the game boots.</summary>
    public static class BootController
    {
        public const string BootProfileString = "Boot";
    }
}
