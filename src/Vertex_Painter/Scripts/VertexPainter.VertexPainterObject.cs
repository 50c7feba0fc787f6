/*
 * Enums that select the paint mode, save target and selection scope.
 */
namespace Ikari.VertexPainter
{
	public enum PaintMode
	{
		Brush,
		Bucket

	}

	public enum SaveMode
	{
		Instance,
		Asset


	}

	public enum SelectionMode
	{
		All,
		Selected
	}
}
