namespace Kitty.GameStates.World.WorldInteractable
{
    /// <summary>
    /// Specifically a <see cref="WorldInteractableTouchReceiver"/> that responds to touch events
    /// with a simple animation hooked into the attached animator.
    /// </summary>
    [System.Obsolete("Use WorldInteractableTouchReceiver instead.")]
    public class JiggleTouchReceiver : WorldInteractableTouchReceiver
    {
    }
}
