/*
 * Base class for event menu content views. RegisterPanels gathers the UIPanels under this object,
 * including inactive ones, and adds each to PanelManager. UnregisterPanels removes them all and
 * empties the list.
 */
using System.Collections.Generic;

using UnityEngine;

using Kitty.Managers;
using Kitty.UI;

namespace Kitty.Shindigs.Common.UI
{
	public abstract class ShindigMenuContentVH : MonoBehaviour
	{
		[SerializeField]
		private MenuTransition menuTransition;

		public MenuTransition MenuTransition
		{
			get { return this.menuTransition; }
		}

		protected List<UIPanel> uiPanels = new List<UIPanel>();

		public virtual void RegisterPanels()
		{
			// The list is appended to and is emptied only by UnregisterPanels.
			this.uiPanels.AddRange(GetComponentsInChildren<UIPanel>(true));
			foreach (var uiPanel in this.uiPanels) {
				PanelManager.AddPanel(uiPanel);
			}
		}

		public virtual void UnregisterPanels()
		{
			foreach (var uiPanel in this.uiPanels) {
				PanelManager.RemovePanel(uiPanel);
			}
			this.uiPanels.Clear();
		}
	}
}
