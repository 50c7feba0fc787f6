using UnityEngine;

namespace Core
{
	/// <summary>
	/// Searches of a transform hierarchy by name. The searches go depth first from the root itself, and skip inactive
	/// objects (and what is below them) unless includeInactive is set.
	/// </summary>
	public static class TransformUtils
	{
		/// <summary>
		/// The first transform named exactly name, or null.
		/// </summary>
		public static Transform FindTransformWithName(Transform root, string name, bool includeInactive = false)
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
