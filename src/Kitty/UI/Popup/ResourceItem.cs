using Kitty.Managers;

namespace Kitty.UI.Popup
{
	/// <summary>
	/// A resource (currency or item) and the amount of it something needs, as the missing-resources and requirement
	/// lists show it. showBalance: show what the player has next to the amount (balanceFormat: "{0}/{1}" is what they
	/// have / what is needed); showMissingOnly: show only the amount still missing. The popup formats are used when the
	/// item is listed in a popup.
	/// </summary>
	public class ResourceItem
	{
		public const string DEFAULT_BALANCE_FORMAT = "{0}/{1}";
		public const string DEFAULT_AMOUNT_FORMAT = "{1}";

		public ResourceItem(string itemId, long amount, bool showBalance, bool showMissingOnly = false,
			string balanceFormat = DEFAULT_BALANCE_FORMAT, string popupBalanceFormat = DEFAULT_BALANCE_FORMAT, string popupAmountFormat = DEFAULT_AMOUNT_FORMAT)
		{
			ItemId = itemId;
			Amount = amount;
			ShowBalance = showBalance;
			ShowMissingOnly = showMissingOnly;
			BalanceFormat = balanceFormat;
			PopupBalanceFormat = popupBalanceFormat;
			PopupAmountFormat = popupAmountFormat;
		}

		public string ItemId { get; private set; }

		/// <summary>The amount needed.</summary>
		public long Amount { get; private set; }

		public bool ShowBalance { get; private set; }

		public bool ShowMissingOnly { get; private set; }

		public string BalanceFormat { get; private set; }

		public string PopupBalanceFormat { get; private set; }

		public string PopupAmountFormat { get; private set; }

		/// <summary>What the player holds now (a currency's balance or an item's count).</summary>
		public long AmountInInventory
		{
			get { return InventoryManager.InventoryItemCount(ItemId); }
		}

		public long MissingAmount
		{
			get
			{
				long missing = Amount - AmountInInventory;
				return missing > 0 ? missing : 0;
			}
		}

		/// <summary>The entry's text: "{0}" is what the player holds, "{1}" the amount needed (or missing).</summary>
		public string FormatAmount(bool inPopup)
		{
			long amount = ShowMissingOnly ? MissingAmount : Amount;
			string format = ShowBalance ? (inPopup ? PopupBalanceFormat : BalanceFormat) : (inPopup ? PopupAmountFormat : DEFAULT_AMOUNT_FORMAT);
			return string.Format(format ?? DEFAULT_AMOUNT_FORMAT, AmountInInventory, amount);
		}
	}
}
