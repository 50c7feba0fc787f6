using UnityEngine;

namespace Kitty.AspectedMonoBehaviours
{
	/// <summary>
	/// The view a cell shows for its cell type (a patch of soil, a stretch of path). The cell owns it: it disposes and
	/// destroys it when the cell goes or its type changes.
	/// </summary>
	public class CellTypePrefab : MonoBehaviour
	{
		public string CellTypeId { get; private set; }

		public string CellTypePrefabId { get; private set; }

		public void Init(string cellTypeId, string cellTypePrefabId)
		{
			CellTypeId = cellTypeId;
			CellTypePrefabId = cellTypePrefabId;
		}

		public void Dispose()
		{
			CellTypeId = null;
			CellTypePrefabId = null;
		}
	}
}
