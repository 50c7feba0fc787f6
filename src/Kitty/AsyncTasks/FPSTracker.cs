using UnityEngine;

namespace Kitty.AsyncTasks
{
	/// <summary>
	/// Measures the frame rate while enabled (for the game stats analytics): the lowest, highest and average frames per
	/// second seen since it was last enabled. A hidden object samples each frame's unscaled time.
	/// </summary>
	public static class FPSTracker
	{
		private static Sampler sampler;
		private static float minFps;
		private static float maxFps;
		private static float totalTime;
		private static int frames;

		public static bool Enabled
		{
			get { return sampler != null; }
		}

		public static float MinFps
		{
			get { return frames > 0 ? minFps : 0f; }
		}

		public static float MaxFps
		{
			get { return frames > 0 ? maxFps : 0f; }
		}

		public static float AvgFps
		{
			get { return totalTime > 0f ? frames / totalTime : 0f; }
		}

		public static void Enable(bool enable)
		{
			if (enable)
			{
				minFps = float.MaxValue;
				maxFps = 0f;
				totalTime = 0f;
				frames = 0;
				if (sampler == null)
				{
					GameObject go = new GameObject("FPSTracker");
					Object.DontDestroyOnLoad(go);
					sampler = go.AddComponent<Sampler>();
				}
			}
			else if (sampler != null)
			{
				Object.Destroy(sampler.gameObject);
				sampler = null;
			}
		}

		private static void Sample(float deltaTime)
		{
			if (deltaTime <= 0f)
			{
				return;
			}
			float fps = 1f / deltaTime;
			minFps = Mathf.Min(minFps, fps);
			maxFps = Mathf.Max(maxFps, fps);
			totalTime += deltaTime;
			frames++;
		}

		private class Sampler : MonoBehaviour
		{
			private void Update()
			{
				Sample(Time.unscaledDeltaTime);
			}
		}
	}
}
