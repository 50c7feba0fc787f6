/*
 * Keeps at most one bouncing arrow per target GameObject in static maps that all callers share
 * until Dispose clears them. Create adds a BoxCollider to a target that has none and records that
 * it did so. It then spawns the arrow under the overlay container, initializes it and subscribes
 * OnDestroyArrow to the arrow's target-click event. OnDestroyArrow plays that arrow's outro, drops
 * both map entries and removes the collider only when Create added it.
 */
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.UI;
using Kitty.Utils;
using System.Collections.Generic;
using System;
using Core;
using gs.data;
using UnityEngine;

namespace Kitty.Managers {

	public class UIBouncingArrowManager {

		static private Dictionary<GameObject, UIBouncingArrow> arrows = new Dictionary<GameObject, UIBouncingArrow>();
		/// <summary>
		/// True when Create added the target's BoxCollider, so OnDestroyArrow removes only
		/// colliders this class put there.
		/// </summary>
		static private Dictionary<GameObject, bool> targetColliderFlags = new Dictionary<GameObject, bool>();

		public static void Dispose() {
			foreach (UIBouncingArrow arrow in arrows.Values) {
				// Resolves to this class's static Destroy, which only starts the outro; the arrow
				// destroys its own GameObject when the outro ends.
				Destroy(arrow);
			}
			arrows.Clear();
			targetColliderFlags.Clear();
		}

		public static UIBouncingArrow Create(Dictionary<string, object> arrowProperties) {
			Transform target = arrowProperties.Get<Transform>("targetTransform");

			// A second request for the same target returns the live arrow, and the new properties
			// are ignored.
			if (arrows.ContainsKey(target.gameObject)) {
				return arrows[target.gameObject];
			}

			// check if target has a collider, if not we need to add one
			BoxCollider collider = target.GetComponent<BoxCollider>();
			targetColliderFlags.Add(target.gameObject, collider == null);
			if (collider == null) {
				if (arrowProperties.Get<bool>("isTargetUIObject")) {
					NGUITools.AddWidgetCollider(target.gameObject);
				}
				else {
					target.gameObject.AddComponent<BoxCollider>();
				}
			}

			UIBouncingArrow arrow = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>(UIBouncingArrow.ASSET_ID).GetComponent<UIBouncingArrow>();
			arrow.transform.SetParent(KittyGameStateController.Instance.OverlayContainer);
			arrow.transform.localScale = Vector3.one;

			arrow.Init(arrowProperties);
			// The arrow raises this with its target GameObject, which is the key used in both
			// maps.
			arrow.TargetClickedEvent += OnDestroyArrow;
			arrows.Add(target.gameObject, arrow);

			return arrow;
		}

		public static void Destroy(UIBouncingArrow arrow) {
			if (arrow != null) {
				arrow.PlayOutro();
			}
		}

		public static void OnDestroyArrow(GameObject target) {
			if (target == null) {
				return;
			}
			if (arrows.ContainsKey(target)) {
				Destroy(arrows[target]);
				arrows.Remove(target);
			}

			if (targetColliderFlags.ContainsKey(target)) {
				if (targetColliderFlags[target]) {
					BoxCollider collider = target.GetComponent<BoxCollider>();
					if (collider != null) {
						UnityEngine.Object.Destroy(collider);
					}
				}

				targetColliderFlags.Remove(target);
			}
		}

		public static UIBouncingArrow GetBouncingArrow(GameObject target) {
			UIBouncingArrow arrow;
			if (arrows.TryGetValue(target, out arrow)) {
				return arrow;
			}

			return null;
		}
	}

}
