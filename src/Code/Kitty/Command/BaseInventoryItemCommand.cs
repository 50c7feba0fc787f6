/*
 * Command that reads "item-id" and "item-quantity" from its data and resolves the item definition
 * through ItemManager. A missing id or unknown definition logs an error and completes the command
 * at once; on success Start only stores the id, definition and quantity.
 */
using gs.data;
using gs.log;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.Command
{
	public class BaseInventoryItemCommand : BaseCommand
	{
		protected static Logger logger = gs.LoggerFactory.GetLogger<BaseInventoryItemCommand>();

		protected const string ITEM_ID_KEY = "item-id";
		protected const string ITEM_QUANTITY_KEY = "item-quantity";

		protected string itemId;
		protected ItemDef itemDef;
		protected int itemQuantity;

		public override void Start ()
		{
			itemId = data.Opt<string> (ITEM_ID_KEY,null);
			if(string.IsNullOrEmpty(itemId))
			{
				logger.Error("Missing item id!");
				Complete ();
				return;
			}

			itemDef = ItemManager.GetItemDef (itemId);
			if(itemDef == null)
			{
				logger.Error("Could not load item def with id '{0}'!", itemId);
				Complete ();
				return;
			}

			itemQuantity = data.Opt<int> (ITEM_QUANTITY_KEY, 0);
			// A missing quantity gives 0, and a negative one is clamped to 0.
			if(itemQuantity < 0) 
			{
				itemQuantity = 0;
			}
		}

		public override void AutoRun ()
		{
			Start ();
		}
	}
}
