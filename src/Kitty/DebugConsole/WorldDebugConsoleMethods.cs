using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.DebugConsole
{
	/// <summary>
	/// The debug console's world tools: the free debug camera (the world's use_debug_camera_event, which the world's
	/// actions answer with the DebugCameraAction; the camera is loaded from Debug/DebugCamera when the scene has none)
	/// and the profiler display (on the debug menu, under the UI root).
	/// </summary>
	public static class WorldDebugConsoleMethods
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Kitty.DebugConsole.WorldDebugConsoleMethods");

		[DebugConsoleMethod("use-debug-camera")]
		public static void UseDebugCamera()
		{
			WorldState world = KittyGameStateController.Instance.CurrentState as WorldState;
			if (world == null)
			{
				logger.Warn("The debug camera is only used in the world");
				return;
			}
			if (DebugCamera.ActiveInstance == null)
			{
				GameObject view = Resources.Load<GameObject>("Debug/DebugCamera");
				if (view == null)
				{
					logger.Error("No debug camera at Resources/Debug/DebugCamera");
					return;
				}
				Object.Instantiate(view).name = view.name;
			}
			// the console closes first: the debug camera's UI is found on the UI root, which is back once the console is hidden
			DebugConsole.Instance.HideConsole();
			Core.DelayedCallController.DelayCall(0.2f, () =>
				{
					world.ActionStateMachine.DispatchEvent(WorldState.USE_DEBUG_CAMERA_EVENT, null);
				}, false);
		}

		[DebugConsoleMethod("toggle-profiler")]
		public static void ToggleProfiler()
		{
			ProfilerDisplay profiler = KittyGameStateController.Instance.UIRootTransform.GetComponentInChildren<ProfilerDisplay>(true);
			if (profiler == null)
			{
				logger.Warn("No profiler display in the scene");
				return;
			}
			profiler.ToggleDisplay();
			logger.Info("Profiler display {0}", profiler.ShowDisplay ? "shown" : "hidden");
		}
	}
}
