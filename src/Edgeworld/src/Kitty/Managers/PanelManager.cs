/*
 * Keeps a static stack of UI panels and gives each a draw depth from its position, with fixed
 * background and overlay panels and a foreground and veil panel moved around the stack. Adding and
 * removing do nothing until Init has been given all four fixed panels. Each add or remove prunes
 * destroyed panels, edits the list, then recomputes every depth, including panels nested under
 * tracked ones, and shows the veil only when some tracked panel asks for it. Dispose clears the
 * stack and nested offsets and needs Init again.
 */
using System.Collections.Generic;
using UnityEngine;
using Kitty.Misc;
using Kitty.Utils;
using gs.log;

namespace Kitty.Managers
{
	public static class PanelManager
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>();

		private const int BACKGROUND_DEPTH = 1;
		private const int FOREGROUND_DEPTH = 1000;
		private const int DEPTH_INCREMENT = 100;
		/// <summary>
		/// Tracked panel i gets 1100 + i * 100, so the bottom one sits just above the foreground's
		/// starting depth and each leaves room below it for the veil and foreground slots and above
		/// it for nested panels.
		/// </summary>
		private const int STARTING_AVAILABLE_DEPTH = 1100;
		private const int OVERLAY_DEPTH = 10000;

		private const int VEIL_DEPTH_BELOW_FOREGROUND = 999;
		private const int VEIL_DEPTH_ABOVE_FOREGROUND = 1001;

		class PanelVO
		{
			public UIPanel Panel;
			public bool ShowVeil;
			public bool ShowForeground;
			public string PanelName;
			public bool ForceToTop;

			public PanelVO(UIPanel panel, bool showVeil = false, bool showForeground = false, string panelName = "", bool forceToTop = false)
			{
				this.Panel = panel;
				this.ShowVeil = showVeil;
				this.ShowForeground = showForeground;
				this.PanelName = panelName;
				this.ForceToTop = forceToTop;
			}
		}

		private static UIPanel veil;
		public static VeilTouchHandler VeilTouchHandler
		{
			get
			{
				return veilTouchHandler;
			}
		}
		private static VeilTouchHandler veilTouchHandler;

		private static UIPanel foreground;

		private static UIPanel background;

		private static UIPanel overlay;

		public static UIPanel Veil
		{
			get
			{
				return veil;
			}
		}

		private static List<PanelVO> panelHierarchy = new List<PanelVO>();

		/// <summary>
		/// Original depth of each untracked nested panel, kept so later passes can place it at its
		/// parent's depth plus that offset.
		/// </summary>
		private static Dictionary<UIPanel, int> nestedPanelOffsets = new Dictionary<UIPanel, int>();

		private static bool initialized = false;



		public static void Init(UIPanel background, UIPanel foreground, UIPanel overlay, UIPanel veil)
		{
			initialized = background != null && foreground != null && overlay != null && veil != null;

			if(!initialized)
			{
				return;
			}

			PanelManager.background = background;
			PanelManager.background.depth = BACKGROUND_DEPTH;
			PanelManager.foreground = foreground;
			PanelManager.foreground.depth = FOREGROUND_DEPTH;
			PanelManager.overlay = overlay;
			PanelManager.overlay.depth = OVERLAY_DEPTH;
			PanelManager.veil = veil;
			veilTouchHandler = PanelManager.veil.transform.Find("VeilSprite").GetComponent<VeilTouchHandler>();
			PanelManager.veil.gameObject.SetActive(false);
		}

		public static void AddPanel(UIPanel panel, bool showVeil = false, bool showForeground = false, string panelName = "", bool forceToTop = false)
		{
			if(!initialized) 
			{
				return;
			}
			if (panel == null) 
			{
				logger.Warn("Attempted to add a null panel to PanelManager.");
				return;
			}

			if(panel.GetComponent<ExcludeFromPanelManager>() != null)
			{
				logger.Warn("Attempted to add an excluded panel to PanelManager.");
				return;
			}	

			PruneHierarchy();

			foreach (PanelVO panelVO in panelHierarchy)
			{
				if(panelVO.Panel == panel)
				{
					logger.Warn("Attempted to add a tracked panel to PanelManager.");
					return;
				}
			}

			PanelVO newPanelVO = new PanelVO(panel, showVeil, showForeground, panelName, forceToTop);

			if(forceToTop || panelHierarchy.Count == 0)
			{
				panelHierarchy.Add(newPanelVO);
			}
			else
			{
				// Walks down from the top past force-to-top entries and inserts just above the
				// first normal one: with [A, B(force), C(force)] adding D stops at A and gives [A,
				// D, B, C]; if every entry is forced the index reaches -1 and D goes to the
				// bottom.
				int belowForceToTopIndex = panelHierarchy.Count - 1;
				for (; belowForceToTopIndex >= 0; belowForceToTopIndex--) 
				{
					if(panelHierarchy[belowForceToTopIndex].ForceToTop == false)
					{
						break;
					}
				}

				if(belowForceToTopIndex == panelHierarchy.Count - 1)
				{
					panelHierarchy.Add(newPanelVO);
				}
				else
				{
					panelHierarchy.Insert(belowForceToTopIndex + 1, newPanelVO);
				}
			}

			UpdateHierarchy();
		}

		public static void AddPanels(Transform parent, bool showVeil, bool showForeground, bool forceToTop = false)
		{
			UIPanel[] panels = parent.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels) 
			{
                AddPanel(panel, showVeil, showForeground, string.Empty, forceToTop);
			}
		}

		public static void RemovePanels(Transform parent)
		{
			UIPanel[] panels = parent.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels) 
			{
				RemovePanel(panel);
			}
		}

		public static void RemovePanel(UIPanel panel)
		{
			if(!initialized) 
			{
				return;
			}
			if(panel == null) 
			{
				logger.Warn("Attempted to remove a null panel to PanelManager.");
				return;
			}

			PruneHierarchy();

			int indexOfPanel = -1;
			for(int i = 0; i < panelHierarchy.Count; ++i)
			{
				if(panelHierarchy[i].Panel == panel)
				{
					indexOfPanel = i;
					break;
				}
			}
			if(indexOfPanel != -1)
			{
				panelHierarchy.RemoveAt(indexOfPanel);
			}

			UpdateHierarchy();
		}

        public static void UpdateDepth(Transform transform, int depth)
        {
            SetDepth(transform, depth);
        }

		private static void SetDepth(Transform transform, int depth)
		{
		    UIPanel panel = transform.GetComponent<UIPanel>();
		    // A nested panel is moved only when it is not itself tracked and either already has a
		    // stored offset or sits below the new base depth; a child at depth 5 under a panel at
		    // 1200 stores 5 and becomes 1205, then 1305 if the parent moves to 1300.
		    if (panel && !ContainsPanel(panel) && (nestedPanelOffsets.ContainsKey(panel) || panel.depth < depth))
		    {
		        if (!nestedPanelOffsets.ContainsKey(panel))
		            nestedPanelOffsets[panel] = panel.depth;
		        panel.depth = depth + nestedPanelOffsets[panel];
		    }

		    foreach (Transform childTransform in transform)
		        SetDepth(childTransform, depth);
		}

		private static void UpdateHierarchy()
		{
			bool veilShown = false;
			bool foregroundShown = false;
			int count = panelHierarchy.Count;
			// Walks from the top so the highest panel asking for the veil or foreground wins.
			// Until a panel asks for the foreground, it is tucked 3 under each panel walked,
			// ending at 1097 under the lowest one if none asks; the veil goes 2 and the foreground
			// 1 under their owning panel.
			for(int i = count - 1; i >= 0; --i)
			{
				var panelVo = panelHierarchy[i];

				panelVo.Panel.depth = STARTING_AVAILABLE_DEPTH + i * DEPTH_INCREMENT;
				UpdateDepth(panelVo.Panel.transform, STARTING_AVAILABLE_DEPTH + i * DEPTH_INCREMENT);

				if(!veilShown && panelVo.ShowVeil)
				{
					veil.depth = panelVo.Panel.depth - 2;
					veilShown = true;
				}
				if (!foregroundShown && panelVo.ShowForeground)
				{
					foreground.depth = panelVo.Panel.depth - 1;
					foregroundShown = true;
				}
				else if (!foregroundShown)
				{
					foreground.depth = panelVo.Panel.depth - 3;
				}
			}

			if (veil.gameObject.activeSelf != veilShown)
			{
				veil.gameObject.SetActive(veilShown);
			}
		}

		private static void PruneHierarchy()
		{
			List<PanelVO> prunedPanels = new List<PanelVO>();
			// Destroyed panels are collected first and removed afterwards so the list is not
			// changed while being indexed.
			for(int i = 0; i < panelHierarchy.Count; ++i) 
			{
				if(panelHierarchy[i].Panel == null || panelHierarchy[i].Panel.gameObject == null) 
				{
					prunedPanels.Add(panelHierarchy[i]);
				}
			}
			for(int i = 0; i < prunedPanels.Count; ++i) 
			{
				panelHierarchy.Remove(prunedPanels[i]);
			}
		}

        private static bool ContainsPanel(UIPanel panel)
        {
            return panelHierarchy.Find(item => item.Panel == panel) != null;
        }

		public static void Dispose()
		{
			panelHierarchy.Clear();
			nestedPanelOffsets.Clear();
			initialized = false;
		}
	}
}
