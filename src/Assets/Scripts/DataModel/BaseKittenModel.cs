/*
 * Gives a kitten its id and a saved state dictionary, and caches the creation timestamp and name
 * from that state when it is built. The setters update the cache and then write the value back to
 * the state. Subclasses override CacheGSData to read their own keys and supply the three
 * description menu strings.
 */
using gs.data;
using System.Collections.Generic;
using Kitty.Utils;
using Kitty.Characters;
using gs;
using gs.log;

namespace Kitty.DataModel
{
	public abstract class BaseKittenModel : BaseModel
	{
		public const string CONFIG_PATH = "characters";

		public const string KITTEN_ID_KEY = "id";
		public const string CREATION_TIMESTAMP_KEY = "creationtimestamp";
		public const string NAME_KEY = "name";

		public string KittenId { get; private set; }
		public CharacterDef Def
		{
			get
			{
				// The definition is looked up again on every read rather than stored.
				return CharacterManager.GetDef(KittenId);
			}
		}

		private long cachedCreationTimestamp;
		private string cachedName;

		public BaseKittenModel(string id, IDictionary<string, object> stateData)
		{
			KittenId = id;
			// State must be assigned before CacheGSData runs, because every cached value is read
			// from it.
			this.stateData = stateData;
			// CacheGSData is virtual, so a subclass override runs here, before the subclass
			// constructor body.
			CacheGSData();
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();

			TryGetStateProperty(CREATION_TIMESTAMP_KEY, out cachedCreationTimestamp);
			TryGetStateProperty(NAME_KEY, out cachedName);
		}

		public long CreationTimestamp
		{
			get
			{
				return cachedCreationTimestamp;
			}
			set
			{
				cachedCreationTimestamp = value;
				SetStateProperty(CREATION_TIMESTAMP_KEY, cachedCreationTimestamp);
			}
		}

		public string Name
		{
			get
			{
				// A stored empty name counts as unset, so the localized display name from the
				// definition is shown instead.
				if (string.IsNullOrEmpty(cachedName))
				{
					return LocalizationUtils.Get(Def.DisplayNameId);
				}
				return cachedName;
			}
			set
			{
				// Assigning the current name again skips the state write.
				if (cachedName == value)
				{
					return;
				}
				cachedName = value;
				SetStateProperty(NAME_KEY, cachedName);
			}
		}

		public abstract string DescriptionMenuTitle { get; }

		public abstract string DescriptionMenuSubTitle { get; }

		public abstract string DescriptionMenuBody { get; }
	}
}
