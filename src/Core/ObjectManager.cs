using UnityEngine;

namespace Core
{
	/// <summary>
	/// Makes scene objects from prefabs: a prefab given, or one loaded from Resources by path.
	/// </summary>
	public static class ObjectManager
	{
		/// <summary>
		/// A copy of the prefab at the Resources path, or null (with an error logged) when there is none.
		/// </summary>
		public static GameObject Instantiate(string resourcePath)
		{
			GameObject prefab = Resources.Load<GameObject>(resourcePath);
			if (prefab == null)
			{
				Debug.LogError(string.Format("ObjectManager - no prefab at Resources path '{0}'", resourcePath));
				return null;
			}
			return Instantiate(prefab);
		}

		public static GameObject Instantiate(GameObject prefab)
		{
			return Object.Instantiate(prefab);
		}
	}
}
