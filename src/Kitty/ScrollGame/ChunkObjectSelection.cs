namespace Kitty.ScrollGame
{
	/// <summary>How a chunk object is highlighted while a tool is dragged over it.</summary>
	public enum ChunkObjectSelection
	{
		None,
		Valid,
		Invalid
	}
}
