using UnityEngine;

namespace Core
{
	/// <summary>
	/// Questions about the scenes the build holds.
	/// </summary>
	public static class SceneUtils
	{
		/// <summary>
		/// Whether a scene of that name can be loaded; the engine here builds scenes from the views under Resources "Scenes/".
		/// </summary>
		public static bool IsSceneInBuild(string sceneName)
		{
			return !string.IsNullOrEmpty(sceneName) && Resources.Load<GameObject>("Scenes/" + sceneName) != null;
		}
	}
}
