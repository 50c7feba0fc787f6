using UnityEngine;

namespace Core.AssetManager
{
	/// <summary>
	/// A loaded asset: the object read from Resources (or a bundle), from which the game gets or instantiates copies.
	/// </summary>
	public class Asset
	{
		private Object assetObject;

		public Asset(AssetVO assetVO, Object assetObject)
		{
			AssetVO = assetVO;
			this.assetObject = assetObject;
		}

		public AssetVO AssetVO { get; private set; }

		public bool IsLoaded
		{
			get { return assetObject != null; }
		}

		/// <summary>
		/// The loaded object as T; for a GameObject asset and a component type, that component of the GameObject.
		/// Null when the asset is unloaded or of another type.
		/// </summary>
		public T Get<T>() where T : Object
		{
			return As<T>(assetObject);
		}

		/// <summary>
		/// A copy of the loaded object (a GameObject copy enters the scene), as T; for a GameObject asset and a
		/// component type, that component of the copy. Null when the asset is unloaded or of another type.
		/// </summary>
		public T Instantiate<T>() where T : Object
		{
			T instance;
			if (!TryInstantiate(out instance))
			{
				Debug.LogError(string.Format("Asset '{0}' cannot be instantiated as {1}", AssetVO.Id, typeof(T).Name));
			}
			return instance;
		}

		public bool TryInstantiate<T>(out T instantiatedObject) where T : Object
		{
			instantiatedObject = null;
			if (assetObject == null || As<T>(assetObject) == null)
			{
				return false;
			}
			instantiatedObject = As<T>(Object.Instantiate(assetObject));
			return instantiatedObject != null;
		}

		/// <summary>
		/// Forgets the loaded object; copies already made stay.
		/// </summary>
		public void Unload()
		{
			assetObject = null;
		}

		private static T As<T>(Object obj) where T : Object
		{
			if (obj == null)
			{
				return null;
			}
			T result = obj as T;
			if (result == null && obj is GameObject && typeof(Component).IsAssignableFrom(typeof(T)))
			{
				result = ((GameObject)obj).GetComponent(typeof(T)) as T;
			}
			return result;
		}
	}
}
