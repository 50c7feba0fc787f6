using System;
using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>
	/// What a UI state keeps of one component of an object: StoreStateData copies the component's values in (when
	/// the state is authored), ApplyStateData puts them back (when the state is shown). ComponentType is the kind of
	/// component it is for.
	/// </summary>
	[Serializable]
	public abstract class UIStateData
	{
		public abstract Type ComponentType { get; }

		public abstract void StoreStateData(GameObject targetObject);

		public abstract void ApplyStateData(GameObject targetObject);
	}
}
