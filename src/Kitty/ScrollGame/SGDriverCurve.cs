using UnityEngine;

namespace Kitty.ScrollGame
{
	/// <summary>
	/// One move of a scroll game: a distance covered at a speed (units per second) along an ease. Sample(dt) advances
	/// the move by dt seconds and gives the distance covered in that step; the steps add up to the whole distance.
	/// </summary>
	public class SGDriverCurve
	{
		public enum EaseType
		{
			/// <summary>At full speed all the way (a move that follows another).</summary>
			Linear,
			/// <summary>Speeds up from rest and slows down to rest.</summary>
			EaseInOut,
			/// <summary>Speeds up from rest, then goes on at full speed.</summary>
			InAndOut,
			/// <summary>Steps back a little before moving on, and slows down to rest past the end and back.</summary>
			StepBack
		}

		private const float STEP_BACK_OVERSHOOT = 1.70158f;

		private readonly float distance;
		private readonly float duration;
		private readonly EaseType easeType;
		private float time;
		private float covered;

		public SGDriverCurve(float distance, float speed, EaseType easeType)
		{
			this.distance = distance;
			this.duration = speed > 0f ? Mathf.Abs(distance) / speed : 0f;
			this.easeType = easeType;
		}

		public float Sample(float dt)
		{
			time += dt;
			float position = HasReachedEnd() ? distance : distance * Ease(time / duration);
			float step = position - covered;
			covered = position;
			return step;
		}

		public bool HasReachedEnd()
		{
			return time >= duration;
		}

		private float Ease(float t)
		{
			t = Mathf.Clamp01(t);
			switch (easeType)
			{
				case EaseType.EaseInOut:
					return t * t * (3f - 2f * t);
				case EaseType.InAndOut:
					// quadratic start up to half the time, then straight on at the speed reached
					return t < 0.5f ? t * t * 4f / 3f : (4f * t - 1f) / 3f;
				case EaseType.StepBack:
					// ease in-out "back": a little backwards first, a little past the end last
					float c = STEP_BACK_OVERSHOOT * 1.525f;
					float t2 = 2f * t;
					return t < 0.5f
						? t2 * t2 * ((c + 1f) * t2 - c) / 2f
						: ((t2 - 2f) * (t2 - 2f) * ((c + 1f) * (t2 - 2f) + c) + 2f) / 2f;
				default:
					return t;
			}
		}
	}
}
