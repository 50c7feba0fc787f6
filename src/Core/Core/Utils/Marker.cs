/*
 * A scene marker drawn in the editor as a colored cube or sphere gizmo. For the IMarker interface
 * it exposes its GameObject name as Id and its transform as Transform.
 */
using UnityEngine;

namespace Core.Utils
{
	public class Marker : MonoBehaviour, Kitty.GameStates.World.IMarker
	{
		public string Id { get { return name; } }
		public Transform Transform { get { return transform; } }

		public enum Types
		{
			Cube,
			Sphere,
		}

		public Types MarkerType;
		public Color Color = Color.red;
		public float Size = 0.1f;

		private static Vector3 size = new Vector3();

		public void OnDrawGizmos()
		{
			Gizmos.color = Color;
			switch (MarkerType)
			{
				case (Types.Sphere):
					// Size is the diameter for spheres and the edge length for cubes.
					Gizmos.DrawSphere(transform.position, Size / 2);
					break;
				case (Types.Cube):
					size.x = size.y = size.z = Size;
					Gizmos.DrawCube(transform.position, size);
					break;
			}
		}

		public static Marker Create(Vector3 position)
		{
			var go = new GameObject();
			go.transform.position = position;
			go.name = "Marker";
			return go.AddComponent<Core.Utils.Marker>();
		}
	}
}
