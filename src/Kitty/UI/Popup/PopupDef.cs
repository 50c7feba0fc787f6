using System.Collections.Generic;
using gs.data;
using Kitty.Managers;

namespace Kitty.UI.Popup
{
	/// <summary>
	/// A popup's definition in the popup definitions asset ("popups.ID"): the asset of its prefab ("assetId") and
	/// the properties every showing of it starts with ("data", merged under the properties of each push).
	/// </summary>
	public class PopupDef
	{
		public const string ASSET_ID_KEY = "assetId";
		public const string DATA_KEY = "data";

		private readonly string id;
		private readonly string assetId;
		private readonly Dictionary<string, object> data;

		public PopupDef(string path)
		{
			int lastDot = path.LastIndexOf('.');
			id = lastDot >= 0 ? path.Substring(lastDot + 1) : path;

			Dictionary<string, object> def = gs.data.Data.Opt<Dictionary<string, object>>(PopupManager.PopupData, path, null);
			assetId = gs.data.Data.Opt<string>(def, ASSET_ID_KEY, id);
			data = gs.data.Data.Opt<Dictionary<string, object>>(def, DATA_KEY, null);
		}

		public string Id
		{
			get { return id; }
		}

		public string AssetId
		{
			get { return assetId; }
		}

		public Dictionary<string, object> Data
		{
			get { return data; }
		}
	}
}
