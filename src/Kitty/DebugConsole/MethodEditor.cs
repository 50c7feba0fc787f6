using UnityEngine.EventSystems;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// A console item's button: a click runs the console method named by "method", passing "param", or the value of
	/// the console property named by "param-property".
	/// </summary>
	public class MethodEditor : BaseValueEditor, IPointerClickHandler
	{
		public void Run()
		{
			string method = Core.JSONUtils.String(configJson, "method", string.Empty);
			string parameter = Core.JSONUtils.String(configJson, "param", null);
			string parameterProperty = Core.JSONUtils.String(configJson, "param-property", null);
			if (!string.IsNullOrEmpty(parameterProperty))
			{
				parameter = DebugConsole.Instance.GetPropertyValue(parameterProperty);
			}
			DebugConsoleMethodRunner.Run(method, parameter);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Run();
		}

		private void OnClick()
		{
			Run();
		}
	}
}
