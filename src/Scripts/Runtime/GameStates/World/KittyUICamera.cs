/*
 * Lazily finds the UICamera on the UI root's child named "Camera" and caches its Camera, looking
 * it up again whenever the cached one is null.
 */
using Core;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public static class KittyUICamera
    {
		private static Camera activeInstance = null;
		public static Camera ActiveInstance
		{
			get
			{
				if (activeInstance == null)
				{
					var kittyHud = KittyGameStateController.Instance.UIRootTransform;
					activeInstance = GameObjectUtils.FindChildComponent<UICamera>(kittyHud, "Camera").cachedCamera;
				}

				return activeInstance;
			}
		}
	}
}
