using System;
using Kitty.UI;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The loading panel shown while something loads (menus, command chain assets). ShowTracked shows it and gives a
	/// handle; the panel hides when every handle given out has been disposed.
	/// </summary>
	public class LoadingMenu : BaseMenu
	{
		public const string ASSET_ID = "GlobalLoadingUI";

		private int openHandles;

		public int OpenHandles
		{
			get { return openHandles; }
		}

		public override void Init(Action onClosedCallback)
		{
			// A tap on the veil or the back button does not take the loading panel away; only its handles do.
			closeOnVeilClick = false;
			base.Init(onClosedCallback);
		}

		public IDisposable ShowTracked()
		{
			if (openHandles++ == 0)
			{
				Show();
			}
			return new Handle(this);
		}

		public override void Dispose()
		{
			openHandles = 0;
			base.Dispose();
		}

		private void Release()
		{
			if (openHandles > 0 && --openHandles == 0)
			{
				Hide(false);
			}
		}

		private class Handle : IDisposable
		{
			private LoadingMenu menu;

			public Handle(LoadingMenu menu)
			{
				this.menu = menu;
			}

			public void Dispose()
			{
				if (menu != null)
				{
					LoadingMenu released = menu;
					menu = null;
					if (released != null)
					{
						released.Release();
					}
				}
			}
		}
	}
}
