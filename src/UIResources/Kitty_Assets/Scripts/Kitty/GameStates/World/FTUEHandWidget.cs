using System;
using System.Collections.Generic;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World {
	/// <summary>
	/// The FTUE hand widget component.
	/// </summary>
	public class FTUEHandWidget : MonoBehaviour, IDisposable {

		public const string ASSET_ID = "FTUEHandWidget";

		[SerializeField]
		private UIWidget containerWidget;
		[SerializeField]
		private UI2DSprite handSprite;
		[SerializeField]
		private UIAsyncTexture iconContainer;

		public UIAsyncTexture IconContainer {
			get {
				return iconContainer;
			}
		}

		public float Alpha {
			set {
				// Clamped to 0..1, e.g. 1.5 becomes 1 and -0.2 becomes 0.
				containerWidget.alpha = Mathf.Min (1.0f, Mathf.Max (0.0f, value));
			}
			get {
				return containerWidget.alpha;
			}
		}

		public int BaseDepth {
			set {
				// The container and every widget below it move by the same offset, so their
				// relative order holds. E.g. container 10 and hand 11, set to 50: the offset is
				// 40, giving 50 and 51.
				int depthOffset = value - containerWidget.depth;

				UIWidget[] components = containerWidget.GetComponentsInChildren<UIWidget> ();
				for (int i = 0; i < components.Length; i++) {
					components[i].depth += depthOffset;
				}
			}
			get {
				return containerWidget.depth;
			}
		}

		public void SetIcon (string assetId, int width = -1, int height = -1) {
			// A negative width or height leaves that size unchanged.
			iconContainer.TextureAssetId = assetId;

			if (width >= 0) {
				iconContainer.width = width;
			}
			if (height >= 0) {
				iconContainer.height = height;
			}
		}

		/// <summary>
		/// Inserts and centers a child widget in the current container widget.
		/// </summary>
		/// <param name="widget">The widget to insert as a child.</param>
		/// <param name="width">The width of the widget (optional). A value of -1 will not modify the width.</param>
		/// <param name="height">The height of the widget (optional). A value of -1 will not modify the height.</param>
		/// <param name="depth">The depth of the widget (optional). A value of -1 will not modify the depth.</param>
		public void InsertChildWidget (UIWidget widget, int width = -1, int height = -1, int depth = -1) {
			widget.transform.SetParent (iconContainer.transform, false);
			widget.transform.localPosition = Vector3.zero;
			// The widget starts at the icon container's depth; a non-negative depth argument
			// overrides it.
			widget.depth = iconContainer.depth;

			if (width >= 0) {
				widget.width = width;
			}
			if (height >= 0) {
				widget.height = height;
			}
			if (depth >= 0) {
				widget.depth = depth;
			}
		}

		/// <summary>
		/// Removes a child widget from the container widget if it exists.
		/// </summary>
		/// <returns>The removed child widget, or null if it does not exist under the container.</returns>
		/// <param name="widget">The widget to remove as a child.</param>
		public UIWidget RemoveChildWidget (UIWidget widget) {
			UIWidget removedWidget = null;

			UIWidget[] components = iconContainer.GetComponentsInChildren<UIWidget> ();
			for (int i = 0; i < components.Length; i++) {
				// GetComponentsInChildren includes iconContainer itself, so it is skipped. The
				// match may be any descendant, and it is detached to the scene root.
				if (components[i] != iconContainer && components[i] == widget) {
					removedWidget = components[i];
					removedWidget.transform.SetParent (null);
					break;
				}
			}

			return removedWidget;
		}

		/// <summary>
		/// Removes all child widgets from the center container excluding itself.
		/// </summary>
		/// <returns>The list of child widgets, or an empty List if no child widgets exist under the container.</returns>
		public List<UIWidget> RemoveAllChildWidgets () {
			List<UIWidget> removedWidgets = new List<UIWidget> ();

			UIWidget[] components = iconContainer.GetComponentsInChildren<UIWidget> ();
			for (int i = 0; i < components.Length; i++) {
				// Exclude the container IconWidget
				if (components[i] != iconContainer && components[i].transform.parent == iconContainer.transform) {
					removedWidgets.Add (components[i]);
					components[i].transform.SetParent (null);
				}
			}

			return removedWidgets;
		}

		public void Dispose () {
		}
	}
}
