using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The HUD's soft currency (coins) balance and how full the coin capacity is (label and bar); SetValues shows a
	/// balance and capacity at once. Doobers of soft currency fly here.
	/// </summary>
	public class SoftCurrencyWidget : CurrencyWidget
	{
		[SerializeField] private UIProgressBar capacityBar;

		private long capacity;

		public void SetValues(uint balance, uint capacity)
		{
			displayedBalance = balance;
			this.capacity = capacity;
			Refresh();
		}

		protected override void Refresh()
		{
			base.Refresh();
			if (capacityBar != null)
			{
				capacityBar.value = capacity > 0 ? Mathf.Clamp01((float)displayedBalance / capacity) : 0f;
			}
		}
	}
}
