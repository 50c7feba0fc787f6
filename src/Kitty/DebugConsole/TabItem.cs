using UnityEngine;
using UnityEngine.UI;

namespace Kitty.DebugConsole
{
	/// <summary>A tab of the debug console; turning its toggle on shows the tab's items (and hides the others').</summary>
	public class TabItem : MonoBehaviour
	{
		private Toggle toggle;

		public string TabName
		{
			get { return name.StartsWith("Tab-") ? name.Substring(4) : name; }
		}

		private void Awake()
		{
			toggle = GetComponent<Toggle>();
			if (toggle != null)
			{
				toggle.onValueChanged.AddListener(OnToggleChanged);
			}
		}

		// a click on the tab (as the player delivers it) turns its toggle on
		private void OnClick()
		{
			if (toggle != null)
			{
				toggle.isOn = true;
			}
		}

		private void OnToggleChanged(bool isOn)
		{
			if (isOn)
			{
				DebugConsole.Instance.SelectTab(this);
			}
		}
	}
}
