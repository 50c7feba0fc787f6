namespace Kitty.GameStates.World.Buildings
{
    /// <summary>
    /// Building class for decorations
    /// </summary>
	public class DecorationBuilding : BaseBuilding
	{
        /// <summary>
        /// Intentionally empty: constructing a decoration runs nothing here.
        /// </summary>
        protected override void OnBuildingConstructed(string timerId)
        {
            // Decorations do nothing on built at this time.
        }
	}
}
