using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.AssetManager
{
	/// <summary>
	/// The manifest of the downloadable content: which asset bundle holds which assets. Its text is JSON:
	/// <code>{"Bundles": {"world": ["town", "farm"], ...}}</code>
	/// (this project ships no asset bundles; the format only lets a cached manifest be read).
	/// </summary>
	public class RemoteManifestVO
	{
		public Dictionary<string, List<string>> Bundles = new Dictionary<string, List<string>>();

		/// <summary>
		/// The manifest read from its JSON text, or null when the text is not a manifest.
		/// </summary>
		public static RemoteManifestVO Deserialize(string data)
		{
			if (string.IsNullOrEmpty(data))
			{
				return null;
			}
			try
			{
				RemoteManifestVO manifest = JsonConvert.DeserializeObject<RemoteManifestVO>(data);
				if (manifest != null && manifest.Bundles == null)
				{
					manifest.Bundles = new Dictionary<string, List<string>>();
				}
				return manifest;
			}
			catch (JsonException e)
			{
				Debug.LogError("RemoteManifestVO - the manifest is not valid: " + e.Message);
				return null;
			}
		}

		public void Dispose()
		{
			Bundles.Clear();
		}
	}
}
