using UnityEngine;
using Kitty.GameStates.World;

namespace Kitty.Utils
{
	/// <summary>
	/// Contains methods and variables for commonly used FTUE tasks
	/// </summary>
	public static class FTUEUtils
	{
		#region Methods
		/// <summary>
		/// Add a FTUEHandWidget instance to the specified widget's UIPanel
		/// </summary>
		/// <returns>The FTUEHandWidget instance.</returns>
		/// <param name="parentTransform">The parent transform.</param>
		/// <param name="baseDepth">The depth the base widget's Panel should be set to</param>
		/// <param name="alpha">The base widget alpha</param>
		public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, float alpha)
		{
			GameObject go = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject>("FTUEHandWidget");
			FTUEHandWidget instance = go.GetComponent<FTUEHandWidget>();
			// worldPositionStays false keeps the prefab's local values, and the position is then
			// reset to the parent's origin.
			instance.transform.SetParent(parentTransform, false);
			instance.transform.localPosition = Vector3.zero;
			instance.BaseDepth = baseDepth;
			instance.Alpha = alpha;
			return instance;
		}

		/// <summary>
		/// Create a FTUEHandWdiget instance
		/// </summary>
		/// <param name="parentTransform">The parent of the FTUEHandWidget root</param>
		/// <param name="baseDepth">The depth the base widget's Panel should be set to</param>
		/// <param name="iconAssetId">The specifid icon for the widget's IconContainer1</param>
		/// <param name="alpha">The base widget alpha</param>
		/// <param name="iconWidth">The width for the icon container</param>
		/// <param name="iconHeight">The height for the icon container</param>
		public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, string iconAssetId, float alpha, int iconWidth = -1, int iconHeight = -1)
		{
			// Builds on the base overload, so parenting, depth and alpha are already set.
			FTUEHandWidget instance = CreateFTUEHandWidget(parentTransform, baseDepth, alpha);
			// A null or empty id leaves the prefab's icon unchanged.
			if ( !string.IsNullOrEmpty(iconAssetId) ) {
				instance.SetIcon(iconAssetId, -1, -1);
			}

			// The default -1 keeps the prefab's size. Any value of 0 or more replaces it,
			// including 0.
			if ( iconWidth >= 0 ) {
				instance.IconContainer.width = iconWidth;
			}

			if ( iconHeight >= 0 ) {
				instance.IconContainer.height = iconHeight;
			}

			return instance;
		}

		/// <summary>
		/// Create a FTUEHandWdiget instance
		/// </summary>
		/// <param name="parentTransform">The parent of the FTUEHandWidget root</param>
		/// <param name="baseDepth">The depth the base widget's Panel should be set to</param>
		/// <param name="alpha">The base widget alpha</param>
		/// <param name="childUIWidget">The widget to add to the FTUEHandWidget</param>
		public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, UIWidget childUIWidget, float alpha, int widgetWidth = -1, int widgetHeight = -1)
		{
			FTUEHandWidget instance = CreateFTUEHandWidget(parentTransform, baseDepth, alpha);

			// With a null widget, the plain hand widget is returned.
			if ( childUIWidget != null ) {
				instance.InsertChildWidget(childUIWidget, widgetWidth, widgetHeight, -1);
			}

			return instance;
		}

		/// <summary>
		/// Create a UI2DSprite with a texture
		/// 
		/// usage: UI2DSprite spriteObject = CreateUI2DSprite(motherBoxTexture);
		/// </summary>
		public static UI2DSprite CreateUI2DSprite(Texture texture)
		{
			UI2DSprite sprite = (new GameObject(texture.name)).AddComponent<UI2DSprite>();
			// The sprite covers the whole texture and is pivoted at its centre.
			sprite.sprite2D = Sprite.Create(texture as Texture2D, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			sprite.width = texture.width;
			sprite.height = texture.height;
			return sprite;
		}

		/// <summary>
		/// Used for point conversion from world to UI/UIIPanel
		/// </summary>
		/// <returns>The point relative to the given transform.</returns>
		public static Vector3 GetRelativeUIPoint(Transform relativeToTransform, Vector3 point, bool pointInWorldSpace)
		{
			// World-space points are projected with the active game camera. Other points are
			// projected with the UI camera. Both are mapped into relativeToTransform through the
			// UI camera.
			Vector3 convertedPoint = NGUIMath.WorldToLocalPoint(point,
			                                                   pointInWorldSpace ? Managers.CameraManager.ActiveCamera.Camera : KittyUICamera.ActiveInstance,
			                                                   KittyUICamera.ActiveInstance, 
			                                                   relativeToTransform);
			// Depth is dropped so the point lies in the UI plane of the transform.
			convertedPoint.z = 0.0f;
			return convertedPoint;
		}

		#endregion
	}
}
