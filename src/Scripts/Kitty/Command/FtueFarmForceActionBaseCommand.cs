/*
 * Shared base for farm tutorial commands that guide the player with a hand widget moving along a
 * spline over the farm's plots. CacheData reads optional tuning values and a plot order from the
 * command's Data and finds the FarmBuildingMenu under WorldUI, failing the command when the menu
 * is absent or no usable plot ids remain. Subclasses then build a hand with one of the
 * CreateFTUEHandWidget overloads and a path with CreateSplineAnimation, and drive both with
 * StartSplineAnimation and StopSplineAnimation. The update callback moves the hand to each
 * interpolated position. A narrative speech bubble may be created from Data and is destroyed when
 * the command completes or fails.
 */
using System.Collections.Generic;
using gs.log;
using gs;
using Kitty.Command;
using Kitty.GameStates.World.Buildings;
using Kitty.GameStates.World;
using Kitty.Managers;
using System;
using Kitty.UI;
using UnityEngine;

namespace Kitty.Command {

	/// <summary>
	/// Base command for all FTUE Farm force actions.
	/// </summary>
	public class FtueFarmForceActionBaseCommand : FtueFarmBaseCommand {

		/// <summary>
		/// Keys read from the command's Data; all are optional and fall back to the defaults below.
		/// </summary>
		public const string ANIMATION_DURATION_KEY = "animation-duration";
		/// <summary>
		/// The value is a list of plot ids split on PLOT_ID_ORDER_DELIMITER, e.g. "p2;p1" makes the
		/// hand visit plot p2 before p1.
		/// </summary>
		public const string ANIMATION_PLOT_ID_ORDER_KEY = "animation-plot-id-order";
		public const string ANIMATION_TOOL_ALPHA_KEY = "animation-tool-alpha";
		public const string START_FTUE_ON_BUILDING_CLICK = "start-ftue-on-building-click";

		private const char PLOT_ID_ORDER_DELIMITER = ';';
		private const float DEFAULT_ANIMATION_DURATION = 3.0f;
		/// <summary>
		/// Used when Data omits the alpha key; the hand widget's Alpha setter clamps any value to
		/// the range 0 to 1.
		/// </summary>
		private const float DEFAULT_TOOL_ALPHA = 0.5f;

		private static gs.log.Logger logger = LoggerFactory.GetLogger<FtueFarmForceActionBaseCommand> ();

		protected float animationDuration;
		protected float animationToolAlpha;
		protected bool startFtueOnBuildingClick;
		/// <summary>
		/// Ordered plot ids the hand visits; filled by CacheData with ids that the farm building
		/// can resolve.
		/// </summary>
		protected List<string> plotOrderIds = new List<string>();
		protected Kitty.GameStates.World.FarmBuildingMenu farmBuildingMenu;
		protected Kitty.GameStates.World.FTUEHandWidget handWidget;
		protected Kitty.Managers.SplineAnimationManager.SplineAnimation splineAnimation;
		protected Kitty.UI.NarrativeSpeechBubble speechBubble;

		public override void Start () {
			base.Start ();
		}

		public override void Complete () {
			base.Complete ();
			DestroyNarrativeDialog ();
		}

		/// <summary>
		/// Besides the base failure handling, this removes the dialog and then completes the
		/// current state of the owning action's state machine.
		/// </summary>
		public override void FailedComplete () {
			base.FailedComplete ();
			DestroyNarrativeDialog ();
			action.Owner.ActionStateMachine.CurrentState.Complete ();
		}

		protected override void CacheData () {
			base.CacheData ();
			// Skips all caching when the base initialisation already failed.
			if (failedToInit) {
				return;
			}

			// Cache the FarmBuildingMenu.
			CacheFarmBuildingMenu ();

			// Cache the optional data.
			animationDuration = gs.data.Data.Opt<float> (Data, ANIMATION_DURATION_KEY, DEFAULT_ANIMATION_DURATION);
			animationToolAlpha = gs.data.Data.Opt<float> (Data, ANIMATION_TOOL_ALPHA_KEY, DEFAULT_TOOL_ALPHA);
			startFtueOnBuildingClick = gs.data.Data.Opt<bool> (Data, START_FTUE_ON_BUILDING_CLICK, false);

			// Cache the plot id order.
			string[] plotIdOrderArray = SplitParams (ANIMATION_PLOT_ID_ORDER_KEY, PLOT_ID_ORDER_DELIMITER);
			// With no explicit order, the hand visits every plot in the order of
			// farmBuilding.FarmPlots.
			if (plotIdOrderArray == null || plotIdOrderArray.Length == 0) {
				for (int i = 0; i < farmBuilding.FarmPlots.Length; i++) {
					plotOrderIds.Add (farmBuilding.FarmPlots[i].PlotId);
				}
			} else {
				// With an explicit order, ids that GetPlotById cannot resolve are dropped, so
				// "a;missing;b" yields [a, b]; duplicate ids are kept and visited again.
				for (int i = 0; i < plotIdOrderArray.Length; i++) {
					string plotId = plotIdOrderArray[i];
					if (farmBuilding.GetPlotById (plotId) != null) {
						plotOrderIds.Add (plotId);
					}
				}
			}

			// An order made only of unknown ids, or a farm with no plots, leaves the list empty
			// and fails the command.
			if (plotOrderIds == null || plotOrderIds.Count == 0) {
				logger.Error ("The plot id order is null or empty for farm '{0}'!", farmId);
				FailedComplete ();
				return;
			}
		}

		protected void CacheFarmBuildingMenu () {
			// Searches WorldUI's children, so the farm menu must already exist under WorldUI when
			// this command caches its data.
			farmBuildingMenu = WorldUI.Instance.GetComponentInChildren<Kitty.GameStates.World.FarmBuildingMenu> ();

			if (farmBuildingMenu == null) {
				logger.Error ("The FarmBuildingMenu for farm '{0}' is null or couldn't be found!", farmId);
				FailedComplete ();
				return;
			}
		}

        /// <summary>
        /// Instantiates a FTUE hand widget.
        /// </summary>
        /// <returns>The FTUE hand widget.</returns>
		protected FTUEHandWidget CreateFTUEHandWidget (Transform parentTransform, int baseDepth) {
			// Loads the prefab by ASSET_ID and parents it without keeping its world position,
			// centred on the parent. The alpha comes from CacheData, so call this after caching.
			FTUEHandWidget handWidget = Core.AssetManager.AssetManager.Instance.Instantiate<GameObject> (FTUEHandWidget.ASSET_ID).GetComponent<FTUEHandWidget>();
			handWidget.transform.SetParent (parentTransform, false);
			handWidget.transform.localPosition = Vector3.zero;
			handWidget.BaseDepth = baseDepth;
			handWidget.Alpha = animationToolAlpha;
			return handWidget;
		}
        /// <summary>
        /// Instantiates a FTUE hand widget with an icon.
        /// </summary>
        /// <returns>The FTUE hand widget.</returns>
		protected FTUEHandWidget CreateFTUEHandWidget (Transform parentTransform, int baseDepth, string iconAssetId, int iconWidth = -1, int iconHeight = -1) {
			// Negative width or height keep the icon container's prefab size; an empty asset id
			// leaves the icon unset.
			FTUEHandWidget handWidget = CreateFTUEHandWidget (parentTransform, baseDepth);
			if (!string.IsNullOrEmpty (iconAssetId)) {
				handWidget.SetIcon (iconAssetId);
			}
			if (iconWidth >= 0) {
				handWidget.IconContainer.width = iconWidth;
			}
			if (iconHeight >= 0) {
				handWidget.IconContainer.height = iconHeight;
			}
			handWidget.BaseDepth = baseDepth;
			return handWidget;
		}
		/// <summary>
        /// Instantiates a FTUE hand widget with an UIWidget.
        /// </summary>
        /// <returns>The FTUE hand widget.</returns>
		protected FTUEHandWidget CreateFTUEHandWidget (Transform parentTransform, int baseDepth, UIWidget childUIWidget, int widgetWidth = -1, int widgetHeight = -1) {
			// The child is parented under the hand's icon container and centred there; -1 sizes
			// keep its current width or height.
			FTUEHandWidget handWidget = CreateFTUEHandWidget (parentTransform, baseDepth);
			if (childUIWidget != null) {
				handWidget.InsertChildWidget (childUIWidget, widgetWidth, widgetHeight);
			}
			handWidget.BaseDepth = baseDepth;
			return handWidget;
		}

		protected UI2DSprite CreateUI2DSprite (Texture texture) {
			// The new GameObject is named after the texture and has no parent. The sprite covers
			// the whole texture with a centred pivot and takes its pixel size, e.g. a 128x64
			// texture gives a 128x64 widget. The texture must be a Texture2D for the cast.
			GameObject go = new GameObject (texture.name);
			UI2DSprite sprite = go.AddComponent<UI2DSprite> ();
			sprite.sprite2D = Sprite.Create (texture as Texture2D, new Rect(0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f));
			sprite.width = texture.width;
			sprite.height = texture.height;
			return sprite;
		}

		protected Vector3 GetRelativeUIPoint (Transform relativeToTransform, Vector3 point, bool pointInWorldSpace = false) {
			// World-space points are projected through the active game camera and UI points
			// through the UI camera, then mapped into relativeToTransform's local space. z is
			// zeroed so the result lies on the UI plane.
			Vector3 relPoint = NGUIMath.WorldToLocalPoint (point, (pointInWorldSpace) ? CameraManager.ActiveCamera.Camera : KittyUICamera.ActiveInstance, KittyUICamera.ActiveInstance, relativeToTransform);
			relPoint.z = 0.0f;
			return relPoint;
		}

		protected SplineAnimationManager.SplineAnimation CreateSplineAnimation (string id) {
			// Passes the farm menu's GameObject, the cached plot path and the cached duration, and
			// reports progress through the three virtual callbacks below.
			SplineAnimationManager.SplineAnimation animation = SplineAnimationManager.CreateSplineAnimation (
				id,
				farmBuildingMenu.gameObject,
				GetSplinePoints (),
				animationDuration,
				OnSplineAnimationUpdate,
				OnSplineAnimationPointReached,
				OnSplineAnimationComplete);

			return animation;
		}

		protected virtual Transform GetSplineRelativeTransform () {
			return farmBuildingMenu.transform;
		}

		protected virtual SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint () {
			// Returning null means the path starts at the first plot.
			return null;
		}

		protected virtual List<SplineAnimationManager.SplineAnimationPoint> GetSplinePoints () {
			List<SplineAnimationManager.SplineAnimationPoint> splinePoints = new List<SplineAnimationManager.SplineAnimationPoint> ();

			// Add the starting point if defined.
			SplineAnimationManager.SplineAnimationPoint startingPoint = GetStartingSplinePoint ();
			if (startingPoint != null) {
				splinePoints.Add (startingPoint);
			}

			// Cache the plot spline points in the given order.
			Transform relTransform = GetSplineRelativeTransform ();
			// Each resolvable plot adds a point keyed by its PlotId, at its world position mapped
			// into relTransform's local UI space.
			for (int i = 0; i < plotOrderIds.Count; i++) {
				FarmPlot plot = farmBuilding.GetPlotById (plotOrderIds[i]);
				if (plot != null) {
					Vector3 position = GetRelativeUIPoint (relTransform, plot.transform.position, true);
					SplineAnimationManager.SplineAnimationPoint splinePoint = new SplineAnimationManager.SplineAnimationPoint (plot.PlotId, position);
					splinePoints.Add (splinePoint);
				}
			}

			// Insert the starting point from the beginning and end for a smooth spline transition.
			splinePoints.Insert (0, splinePoints[0]);
			// Together with the insert above, this repeats the end points, so [A, B, C] becomes
			// [A, A, B, C, C]; both index lookups need the list to hold at least one point.
			splinePoints.Add (splinePoints[splinePoints.Count - 1]);
			return splinePoints;
		}

		protected virtual void StartSplineAnimation () {
			// Hand and animation are each checked separately, so either may be missing.
			if (handWidget != null) {
				handWidget.gameObject.SetActive (true);
			}
			if (splineAnimation != null) {
				splineAnimation.Start (true);
			}
		}

		protected virtual void StopSplineAnimation () {
			if (handWidget != null) {
				handWidget.gameObject.SetActive (false);
			}
			if (splineAnimation != null) {
				splineAnimation.Stop ();
			}
		}

		/// <summary>
		/// Receives each interpolated position in the same local space as the spline points and
		/// places the hand there.
		/// </summary>
		protected virtual void OnSplineAnimationUpdate (Vector3 position) {
			if (handWidget != null) {
				handWidget.transform.localPosition = position;
			}
		}

		/// <summary>
		/// Empty hooks that subclasses override to react to each plot reached and to the end of the
		/// path.
		/// </summary>
		protected virtual void OnSplineAnimationPointReached (SplineAnimationManager.SplineAnimationPoint splinePoint) {
		}

		protected virtual void OnSplineAnimationComplete () {
		}

        /// <summary>
        /// Creates the narrative dialog.
        /// </summary>
        protected void CreateNarrativeDialog () {
            // Cache the dialog id in.
            string dialogId = gs.data.Data.Opt<string> (Data, DIALOG_ID_KEY, null);
			// Without a dialog id no bubble is created, and speechBubble keeps its previous value.
			if (string.IsNullOrEmpty (dialogId)) {
				return;
			}

			// Cache the anchoring side.
			string anchor = gs.data.Data.Opt<string> (Data, DIALOG_ANCHORING_KEY, null);
			// A missing anchor defaults to "NE"; an anchor not listed in
			// NarrativeSpeechBubble.ANCHOR_TYPES logs an error and creates no bubble.
			if (string.IsNullOrEmpty(anchor)) {
				anchor = "NE";
			} else if (Array.IndexOf (NarrativeSpeechBubble.ANCHOR_TYPES, anchor) == -1) {
				logger.Error ("Invalid dialog anchoring.");
				return;
			}

			// Instantiate the dialog.
			speechBubble = NarrativeSpeechBubbleManager.Create (dialogId, string.Empty, anchor, false, null);
        }

        /// <summary>
        /// Destroys the narrative dialog.
        /// </summary>
        protected void DestroyNarrativeDialog () {
			// Only a bubble created by CreateNarrativeDialog is destroyed; the field itself is not
			// cleared here.
			if (speechBubble != null) {
				NarrativeSpeechBubbleManager.DestroySpeechBubble (speechBubble, true);
			}
		}
	}
}
