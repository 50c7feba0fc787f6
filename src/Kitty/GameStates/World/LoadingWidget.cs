using System.Collections.Generic;
using Core.AssetManager;
using UnityEngine;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// The small spinner shown over a UI texture while its image loads. Spinners are pooled: GetAndSetParent puts one
	/// over the widget (made from the "LoadingWidget" asset when the manifest has it, else a bare object), Free hides
	/// it and keeps it for the next load.
	/// </summary>
	public class LoadingWidget : MonoBehaviour
	{
		public const string ASSET_ID = "LoadingWidget";

		private static readonly Stack<LoadingWidget> pool = new Stack<LoadingWidget>();

		public static int PooledCount
		{
			get { return pool.Count; }
		}

		public static LoadingWidget GetAndSetParent(UIWidget parentWidget)
		{
			LoadingWidget widget = null;
			while (pool.Count > 0 && widget == null)
			{
				widget = pool.Pop();
			}
			if (widget == null)
			{
				widget = Create();
			}
			widget.transform.SetParent(parentWidget.transform, false);
			widget.transform.localPosition = Vector3.zero;
			widget.gameObject.layer = parentWidget.gameObject.layer;
			widget.gameObject.SetActive(true);
			return widget;
		}

		public static void Free(LoadingWidget widget)
		{
			if (widget == null)
			{
				return;
			}
			widget.gameObject.SetActive(false);
			widget.transform.SetParent(null, false);
			pool.Push(widget);
		}

		private static LoadingWidget Create()
		{
			GameObject go = null;
			AssetManager assetManager = AssetManager.Instance;
			if (assetManager != null && assetManager.ManifestHasKey(ASSET_ID) && assetManager.LoadAssetSync(ASSET_ID).Success)
			{
				go = assetManager.Instantiate<GameObject>(ASSET_ID);
			}
			if (go == null)
			{
				go = new GameObject(ASSET_ID);
			}
			LoadingWidget widget = go.GetComponent<LoadingWidget>();
			return widget != null ? widget : go.AddComponent<LoadingWidget>();
		}
	}
}
