/*
 * Keeps, for one UI state, whether the object's Localize component is enabled and which term it
 * shows, copying both from the component when stored and back when applied.
 */
using System;
using UnityEngine;

namespace Kitty.UI.State
{
	/// <summary>The term a localized object shows.</summary>
	[Serializable]
	public class UIStateDataLocalize : UIStateData
	{
		[SerializeField] private bool enabled;
		[SerializeField] private string term;

		public override Type ComponentType { get { return typeof(I2.Loc.Localize); } }

		public override void StoreStateData(GameObject targetObject)
		{
			// The target must carry a Localize component, since the result is used without a null
			// check.
			I2.Loc.Localize localize = targetObject.GetComponent<I2.Loc.Localize>();
			enabled = localize.enabled;
			term = localize.Term;
		}

		public override void ApplyStateData(GameObject targetObject)
		{
			I2.Loc.Localize localize = targetObject.GetComponent<I2.Loc.Localize>();
			localize.enabled = enabled;
			localize.SetTerm(term);
		}
	}
}
