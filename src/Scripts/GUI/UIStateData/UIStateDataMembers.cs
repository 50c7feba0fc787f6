/*
 * Captures and restores a snapshot of one GameObject's UI state as per-component records, with one
 * typed array per supported component kind. Store reads the object's components and, for each
 * kind, either fills that array with one fresh record or empties it. Apply walks the same arrays
 * in the same order and writes each record back. The arrays are serialized by Unity, so a snapshot
 * persists with the object, and TryGetStateData reads them through a lazily built type lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.UI.State
{
	[Serializable]
	public class UIStateDataMembers
	{
		/// <summary>
		/// Each array holds either no record, when that component kind was absent at the last
		/// Store, or exactly one; Apply ignores any other length.
		/// </summary>
		[SerializeField] private UIStateDataTransform[] transformData = new UIStateDataTransform[0];
		[SerializeField] private UIStateDataUIWidget[] widgetData = new UIStateDataUIWidget[0];
		[SerializeField] private UIStateDataUISprite[] spriteData = new UIStateDataUISprite[0];
		[SerializeField] private UIStateDataUILabel[] labelData = new UIStateDataUILabel[0];
		[SerializeField] private UIStateDataUITexture[] textureData = new UIStateDataUITexture[0];
		[SerializeField] private UIStateDataUIAsyncTexture[] asyncTextureData = new UIStateDataUIAsyncTexture[0];
		[SerializeField] private UIStateDataUI2DSprite[] ui2DSpriteData = new UIStateDataUI2DSprite[0];
		[SerializeField] private UIStateDataTMP[] textMeshProData = new UIStateDataTMP[0];
		[SerializeField] private UIStateDataRenderQueue[] renderQueueData = new UIStateDataRenderQueue[0];
		[SerializeField] private UIStateDataSpriteRenderer[] spriteRendererData = new UIStateDataSpriteRenderer[0];
		[SerializeField] private UIStateDataTextContainer[] textContainers = new UIStateDataTextContainer[0];
		[SerializeField] private UIStateDataUILayout[] uiLayoutData = new UIStateDataUILayout[0];
		[SerializeField] private UIStateDataAnimatedAlpha[] animatedAlphaData = new UIStateDataAnimatedAlpha[0];
		[SerializeField] private UIStateDataAnimatedColor[] animatedColorData = new UIStateDataAnimatedColor[0];
		[SerializeField] private UIStateDataAnimatedWidget[] animatedWidgetData = new UIStateDataAnimatedWidget[0];
		[SerializeField] private UIStateDataLocalize[] localizeData = new UIStateDataLocalize[0];
		[SerializeField] private UIStateDataCollider[] colliderData = new UIStateDataCollider[0];
		
		/// <summary>
		/// Built on the first TryGetStateData call. It has no SerializeField, so Unity does not
		/// persist it and it starts null again after loading.
		/// </summary>
		private Dictionary<Type, UIStateData[]> typeToUIStateDataMap = null;
		
		public void Store(GameObject go)
		{
			// Matching is by exact runtime type. An object whose widget is a UILabel lists UILabel
			// but not UIWidget, so only labelData is filled, and its record already carries the
			// widget fields through its base class; this keeps one component from being captured
			// twice.
			var typesPresent = new HashSet<Type>();
			// Added explicitly so the transform record is kept even when the object's transform is
			// a subclass such as RectTransform, which the exact-type match would otherwise miss.
			typesPresent.Add(typeof(Transform));
			
			var components = go.GetComponents<Component>();
			foreach(Component component in components)
			{
				typesPresent.Add(component.GetType());
			}
			
			TryStoreStateData(ref transformData, go, typesPresent);
			TryStoreStateData(ref widgetData, go, typesPresent);
			TryStoreStateData(ref spriteData, go, typesPresent);
			TryStoreStateData(ref labelData, go, typesPresent);
			TryStoreStateData(ref textureData, go, typesPresent);
			TryStoreStateData(ref asyncTextureData, go, typesPresent);
			TryStoreStateData(ref ui2DSpriteData, go, typesPresent);
			TryStoreStateData(ref textMeshProData, go, typesPresent);
			TryStoreStateData(ref renderQueueData, go, typesPresent);
			TryStoreStateData(ref spriteRendererData, go, typesPresent);
			TryStoreStateData(ref textContainers, go, typesPresent);
			TryStoreStateData(ref uiLayoutData, go, typesPresent);
			TryStoreStateData(ref animatedAlphaData, go, typesPresent);	
			TryStoreStateData(ref animatedColorData, go, typesPresent);	
			TryStoreStateData(ref animatedWidgetData, go, typesPresent);
			TryStoreStateData(ref localizeData, go, typesPresent);
			TryStoreStateData(ref colliderData, go, typesPresent);
		}
		
		public void Apply(GameObject go)
		{
			// Records are applied in declaration order with the transform first, so activation and
			// the local transform are restored before any component-specific record runs.
			TryApplyStateData(transformData, go);
			TryApplyStateData(widgetData, go);
			TryApplyStateData(spriteData, go);
			TryApplyStateData(labelData, go);
			TryApplyStateData(textureData, go);
			TryApplyStateData(asyncTextureData, go);
			TryApplyStateData(ui2DSpriteData, go);
			TryApplyStateData(textMeshProData, go);
			TryApplyStateData(renderQueueData, go);
			TryApplyStateData(spriteRendererData, go);
			TryApplyStateData(textContainers, go);
			TryApplyStateData(uiLayoutData, go);
			TryApplyStateData(animatedAlphaData, go);
			TryApplyStateData(animatedColorData, go);
			TryApplyStateData(animatedWidgetData, go);
			TryApplyStateData(localizeData, go);
			TryApplyStateData(colliderData, go);
		}
		
		/// <summary>
		/// Returns the array stored for exactly T; asking for UIStateDataUIWidget yields only
		/// widgetData, never the label or sprite arrays. It returns false only for a T that is none
		/// of the seventeen mapped record types, and a mapped kind with nothing stored returns true
		/// with an empty array.
		/// </summary>
		public bool TryGetStateData<T>(out T[] stateData) where T : UIStateData
		{
			InitTypeToUIStateDataMap();
			UIStateData[] result;
			if(typeToUIStateDataMap.TryGetValue(typeof(T), out result) == false)
			{
				stateData = null;
				return false;
			}
			stateData = (T[])result;			
			return true;
		}
		
		private void InitTypeToUIStateDataMap()
		{
			if(typeToUIStateDataMap == null)
			{
				typeToUIStateDataMap = new Dictionary<Type, UIStateData[]>()
				{
					{ typeof(UIStateDataTransform), transformData },
					{ typeof(UIStateDataUIWidget), widgetData },
					{ typeof(UIStateDataUISprite), spriteData },
					{ typeof(UIStateDataUILabel), labelData },
					{ typeof(UIStateDataUITexture), textureData },
					{ typeof(UIStateDataUIAsyncTexture), asyncTextureData },
					{ typeof(UIStateDataUI2DSprite), ui2DSpriteData },
					{ typeof(UIStateDataTMP), textMeshProData },
					{ typeof(UIStateDataRenderQueue), renderQueueData },
					{ typeof(UIStateDataSpriteRenderer), spriteRendererData },
					{ typeof(UIStateDataTextContainer), textContainers },
					{ typeof(UIStateDataUILayout), uiLayoutData },
					{ typeof(UIStateDataAnimatedAlpha), animatedAlphaData },
					{ typeof(UIStateDataAnimatedColor), animatedColorData },
					{ typeof(UIStateDataAnimatedWidget), animatedWidgetData },
					{ typeof(UIStateDataLocalize), localizeData },
					{ typeof(UIStateDataCollider), colliderData },
				};
			}
		}
		
		/// <summary>
		/// Creates a throwaway record only to read its ComponentType. When the object has that
		/// exact type, the array is replaced by a new one-element array holding the freshly stored
		/// record.
		/// </summary>
		public static void TryStoreStateData<T>(ref T[] data, GameObject targetGo, HashSet<Type> typesPresent) where T : UIStateData
		{
			T dataInstance = Activator.CreateInstance<T>();
			if(typesPresent.Contains(dataInstance.ComponentType) && targetGo.GetComponent(dataInstance.ComponentType) != null)
			{
				data = new T[]{ dataInstance };
				data[0].StoreStateData(targetGo);
			}
			else if(data.Length > 0)
			{
				// An absent component clears an earlier snapshot, while an already empty array is
				// left as it is, avoiding a new allocation.
				data = new T[0];
			}
		}
		
		/// <summary>
		/// Acts only on one-element arrays, and only when the target still has the recorded
		/// component type; otherwise the record is skipped.
		/// </summary>
		public static void TryApplyStateData(UIStateData[] data, GameObject targetGo)
		{
			if(data.Length == 1)
			{
				UIStateData dataInstance = data[0];
				if(targetGo.GetComponent(dataInstance.ComponentType) != null)
				{
					data[0].ApplyStateData(targetGo);
				}
			}
		}
	}
}
