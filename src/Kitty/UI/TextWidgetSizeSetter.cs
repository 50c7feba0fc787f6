using UnityEngine;

namespace Kitty.UI
{
	/// <summary>
	/// Sizes a widget to the TextMeshPro text it holds (e.g. a name plate that fits its name): the width is the text's
	/// length in characters times the font size times charWidth (the average character width as a share of the font
	/// size), plus padding on each side.
	/// </summary>
	public class TextWidgetSizeSetter : MonoBehaviour
	{
		[SerializeField] private TMPro.TextMeshPro text;
		[SerializeField] private UIWidget widget;
		[SerializeField] private float charWidth = 0.6f;
		[SerializeField] private int padding = 10;

		public void SetWidgetToTextSize()
		{
			TMPro.TextMeshPro label = text != null ? text : GetComponent<TMPro.TextMeshPro>();
			UIWidget target = widget != null ? widget : GetComponent<UIWidget>();
			if (label == null || target == null)
			{
				return;
			}
			string content = label.text ?? string.Empty;
			target.width = Mathf.Max(target.minWidth, Mathf.CeilToInt(content.Length * label.fontSize * charWidth) + padding * 2);
		}
	}
}
