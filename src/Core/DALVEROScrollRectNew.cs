using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core
{
	/// <summary>
	/// A scroll rect whose drag start can be called by a subclass that handles the drag events itself
	/// (DALVEROScrollRect).
	/// </summary>
	public class DALVEROScrollRectNew : ScrollRect
	{
		/// <summary>
		/// Starts a drag of the content from the event's pointer position.
		/// </summary>
		protected void BeginDrag(PointerEventData eventData)
		{
			base.OnBeginDrag(eventData);
		}
	}
}
