using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// The circle a building menu draws on the ground around the building it is open for. It follows the building
	/// and is sized to its footprint; it hides while no building is set.
	/// </summary>
	public class SelectedBuildingCircle : MonoBehaviour
	{
		[Tooltip("Scale of the circle per cell of the building's larger side")]
		[SerializeField]
		private float scalePerCell = 1f;

		[Tooltip("Height above the ground")]
		[SerializeField]
		private float heightOffset = 0.05f;

		private BaseBuilding building;

		public BaseBuilding Building
		{
			get { return building; }
			set
			{
				building = value;
				gameObject.SetActive(building != null);
				Follow();
			}
		}

		private void LateUpdate()
		{
			Follow();
		}

		private void Follow()
		{
			if (building == null)
			{
				return;
			}

			Placeable placeable = building.Placeable;
			Vector3 position = placeable != null ? placeable.CachedTransform.position : building.transform.position;
			position.y += heightOffset;
			transform.position = position;

			if (placeable != null)
			{
				float size = Mathf.Max(placeable.CellWidth, placeable.CellHeight) * scalePerCell;
				transform.localScale = new Vector3(size, size, size);
			}
		}
	}
}
