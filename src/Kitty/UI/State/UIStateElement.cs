using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>
	/// One object's look in each state of a UIStateController: for each state (by index) the values its components
	/// take (UIStateDataMembers). ShowState applies the state's values to the target object (this object when no
	/// target is set).
	/// </summary>
	public class UIStateElement : MonoBehaviour
	{
		[SerializeField] private GameObject target;
		[SerializeField] private UIStateDataMembers[] stateData = new UIStateDataMembers[0];

		public GameObject Target
		{
			get { return target != null ? target : gameObject; }
		}

		public UIStateDataMembers[] StateData
		{
			get { return stateData; }
		}

		public void ShowState(int stateIndex)
		{
			if (stateIndex < 0 || stateData == null || stateIndex >= stateData.Length || stateData[stateIndex] == null)
			{
				return;
			}
			stateData[stateIndex].Apply(Target);
		}

		/// <summary>Keeps the target's current look as the given state's.</summary>
		public void StoreState(int stateIndex)
		{
			if (stateIndex < 0)
			{
				return;
			}
			if (stateData == null || stateIndex >= stateData.Length)
			{
				UIStateDataMembers[] grown = new UIStateDataMembers[stateIndex + 1];
				if (stateData != null)
				{
					System.Array.Copy(stateData, grown, stateData.Length);
				}
				stateData = grown;
			}
			if (stateData[stateIndex] == null)
			{
				stateData[stateIndex] = new UIStateDataMembers();
			}
			stateData[stateIndex].Store(Target);
		}
	}
}
