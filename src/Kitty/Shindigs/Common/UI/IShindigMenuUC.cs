using System;

namespace Kitty.Shindigs.Common.UI
{
	/// <summary>
	/// The controller of one tab of a ShindigMenu: Init when the menu is made, Show and Hide as its tab is selected,
	/// Update every frame while it is shown.
	/// </summary>
	public interface IShindigMenuUC : IDisposable
	{
		void Init(ShindigMenu menu);

		void Show();

		void Hide();

		void Update();

		/// <summary>True when the controller handles a click on that tab itself; targetTab is then the tab to select.</summary>
		bool HandlesTabClick(int tabIndex, ref int targetTab);
	}
}
