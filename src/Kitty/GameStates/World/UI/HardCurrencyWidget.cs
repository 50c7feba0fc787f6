namespace Kitty.GameStates.World.UI
{
	/// <summary>
	/// The HUD's premium currency (gems) balance; SetValue shows a balance at once. Doobers of premium currency fly here.
	/// </summary>
	public class HardCurrencyWidget : CurrencyWidget
	{
		public void SetValue(uint balance)
		{
			displayedBalance = balance;
			Refresh();
		}
	}
}
