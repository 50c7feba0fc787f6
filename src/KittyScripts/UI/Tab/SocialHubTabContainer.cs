/*
 * Manages a row of tabs laid out by a grid. Tabs are addressed by their list index, which Init
 * hands to each tab together with the click event name. CurrentTab reports the first selected tab
 * that is also active, or -1. Methods that change which tabs show call UpdateTabLayout so the grid
 * repositions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.UI.Tab
{
	public class BaseTabContainer : global::UnityEngine.MonoBehaviour
	{
		[global::UnityEngine.SerializeField]
		protected System.Collections.Generic.List<global::Kitty.UI.Tab.BaseTab> tabs;

		[global::UnityEngine.SerializeField]
		protected UIGrid tabLayout;

		public virtual int CurrentTab
		{
			get
			{
				for (int i = 0; i < tabs.Count; i++)
				{
					if (tabs[i].IsSelected && tabs[i].gameObject.activeSelf)
					{
						return i;
					}
				}
				return -1;
			}
		}

		public virtual void Init(string clickEvent, int defaultTab = 0)
		{
			for (int i = 0; i < tabs.Count; i++)
			{
				// Only the default tab starts selected, and every badge is reset to zero.
				tabs[i].Init(i, i == defaultTab, clickEvent);
				tabs[i].SetBadgeValue(0);
			}
			SelectDefault(defaultTab);
		}

		public virtual void Dispose()
		{
			foreach (global::Kitty.UI.Tab.BaseTab tab in tabs)
			{
				tab.Dispose();
			}
		}

		public virtual void Reset()
		{
			foreach (global::Kitty.UI.Tab.BaseTab tab in tabs)
			{
				tab.gameObject.SetActive(true);
				tab.SetBadgeValue(0);
			}
			UpdateTabLayout();
		}

		public virtual void UpdateTabLayout()
		{
			if (tabLayout != null)
			{
				tabLayout.Reposition();
			}
		}

		public virtual void SelectDefault(int defaultTab = 0)
		{
			tabs[defaultTab].SelectTab(true, true);
			UpdateTabLayout();
		}

		public virtual void SelectTab(int tabIndex, bool notify = true)
		{
			// An index at or past the tab count changes no selection but still lays out the grid
			// again.
			if (tabIndex < tabs.Count)
			{
				for (int i = 0; i < tabs.Count; i++)
				{
					tabs[i].SelectTab(i == tabIndex, notify);
				}
			}
			UpdateTabLayout();
		}

		public virtual void SetTabActive(int tabIndex, bool active)
		{
			if (tabIndex < tabs.Count)
			{
				tabs[tabIndex].gameObject.SetActive(active);
			}
			UpdateTabLayout();
		}

		public virtual void SetTabBadge(int tabIndex, int value)
		{
			if (tabIndex < tabs.Count)
			{
				tabs[tabIndex].SetBadgeValue(value);
			}
		}

		public virtual global::UnityEngine.Vector3 TabPosition(int tabIndex)
		{
			if (tabIndex < tabs.Count)
			{
				return tabs[tabIndex].transform.position;
			}
			// Indices past the end return the world origin.
			return global::UnityEngine.Vector3.zero;
		}
	}
}
