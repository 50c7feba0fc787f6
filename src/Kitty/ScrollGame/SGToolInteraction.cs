namespace Kitty.ScrollGame
{
	/// <summary>What a scroll game tool does to the objects it is dropped on.</summary>
	public enum SGToolInteraction
	{
		/// <summary>Catches the catchables (and whatever obstructs them).</summary>
		Catch,
		/// <summary>Destroys obstacles.</summary>
		Destroy,
		/// <summary>Reveals what hidden catchables hold.</summary>
		Radar,
		/// <summary>Only moves the game on.</summary>
		Move
	}
}
