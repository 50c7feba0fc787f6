using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.AssetManager
{
	/// <summary>
	/// The asset manifest shipped with the game (Resources "Manifest/AssetManifest"): every asset key and where it is.
	/// Its text is JSON:
	/// <code>
	/// {"Game": {"Assets": {
	///     "config0": {"Id": "config0", "Path": "Data/config0", "IsResource": true},
	///     "WorldUI": {"Path": "UI/WorldUI", "IsResource": true},
	///     "town": {"IsResource": false, "BundleId": "world", "AssetName": "Town"}
	/// }}}
	/// </code>
	/// "Id" defaults to the entry's key; "Path" is the Resources path without extension; "BundleId" and
	/// "AssetName" (default: the Id) name the asset bundle and the asset in it of a non-resource asset ("BundleId"
	/// of a resource asset is always "[RESOURCE]").
	/// </summary>
	public class EmbeddedManifestVO
	{
		public GameManifestVO Game;

		/// <summary>
		/// The manifest read from its JSON text, or null (with an error logged) when the text is not a manifest.
		/// </summary>
		public static EmbeddedManifestVO Deserialize(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				Debug.LogError("EmbeddedManifestVO - the manifest text is empty.");
				return null;
			}
			EmbeddedManifestVO manifest;
			try
			{
				manifest = JsonConvert.DeserializeObject<EmbeddedManifestVO>(data);
			}
			catch (JsonException e)
			{
				Debug.LogError("EmbeddedManifestVO - the manifest is not valid: " + e.Message);
				return null;
			}
			if (manifest == null || manifest.Game == null || manifest.Game.Assets == null)
			{
				Debug.LogError("EmbeddedManifestVO - the manifest has no Game.Assets.");
				return null;
			}
			foreach (KeyValuePair<string, AssetVO> entry in manifest.Game.Assets)
			{
				AssetVO assetVO = entry.Value;
				if (assetVO == null)
				{
					Debug.LogError("EmbeddedManifestVO - the entry '" + entry.Key + "' is empty.");
					return null;
				}
				if (string.IsNullOrEmpty(assetVO.Id))
				{
					assetVO.Id = entry.Key;
				}
				if (string.IsNullOrEmpty(assetVO.AssetName))
				{
					assetVO.AssetName = assetVO.Id;
				}
				if (assetVO.IsResource)
				{
					assetVO.BundleId = AssetVO.RESOURCE_BUNDLE_ID;
				}
				else if (string.IsNullOrEmpty(assetVO.BundleId))
				{
					assetVO.BundleId = string.Empty;
				}
			}
			return manifest;
		}
	}

	/// <summary>
	/// The game's part of the embedded manifest.
	/// </summary>
	public class GameManifestVO
	{
		public Dictionary<string, AssetVO> Assets;
	}
}
