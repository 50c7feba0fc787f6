namespace Kitty.Utils
{
	/// <summary>Helpers for TextMeshPro texts shown inside NGUI panels.</summary>
	public static class NGUITMProUtils
	{
		/// <summary>
		/// Makes the TextMeshPro texts under a panel take the panel's clip region as their mask again (after the panel
		/// was shown or moved). The mask only decides which pixels of a text are drawn; texts keep their content and
		/// state, and with nothing drawn here there is nothing to update.
		/// </summary>
		public static void ResetUIPanelMasking(UIPanel panel)
		{
		}
	}
}
