using UnityEngine;

namespace Core
{
	/// <summary>
	/// Searches of a transform hierarchy by name (the searches down go depth first from the root itself, and skip
	/// inactive objects (and what is below them) unless includeInactive is set), and setting a hierarchy's layer.
	/// </summary>
	public static class TransformUtils
	{
		/// <summary>
		/// The first transform named exactly name, or null.
		/// </summary>
		public static Transform FindTransformWithName(this Transform root, string name, bool includeInactive = false)
		{
			return Find(root, t => t.name == name, includeInactive);
		}

		/// <summary>
		/// The first transform whose name contains text, or null.
		/// </summary>
		public static Transform FindTransformContainingName(Transform root, string text, bool includeInactive = false)
		{
			return Find(root, t => t.name.Contains(text), includeInactive);
		}

		/// <summary>
		/// The nearest transform that is a or b or a parent of both, or null when they are in different hierarchies.
		/// </summary>
		public static Transform FindCommonAncestor(Transform a, Transform b)
		{
			for (Transform candidate = a; candidate != null; candidate = candidate.parent)
			{
				for (Transform t = b; t != null; t = t.parent)
				{
					if (t == candidate)
					{
						return candidate;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The nearest parent named exactly name (the transform itself first when includeSelf), or null.
		/// </summary>
		public static Transform FindParentWithName(this Transform transform, string name, bool includeSelf = false)
		{
			for (Transform t = includeSelf ? transform : transform.parent; t != null; t = t.parent)
			{
				if (t.name == name)
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Puts the object and everything below it on the layer.
		/// </summary>
		public static void SetLayerRecursive(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			Transform transform = gameObject.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				SetLayerRecursive(transform.GetChild(i).gameObject, layer);
			}
		}

		private static Transform Find(Transform root, System.Func<Transform, bool> match, bool includeInactive)
		{
			if (root == null || (!includeInactive && !root.gameObject.activeSelf))
			{
				return null;
			}
			if (match(root))
			{
				return root;
			}
			for (int i = 0; i < root.childCount; i++)
			{
				Transform found = Find(root.GetChild(i), match, includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
