/*
 * Base for a HUD section shown and hidden through a legacy Animation component. Init picks one in
 * clip and one out clip, then poses the region at the first frame of the in clip. Show and Hide
 * either play the matching clip or, when immediate, stop playback and sample the first frame of
 * the other clip. IsActive guards both calls, so a repeated Show or Hide does nothing. Subclasses
 * supply the unlock test and the toggling of child elements.
 */
using UnityEngine;
using Kitty.UI;

namespace Kitty.GameStates.World
{
	public abstract class HudRegion : MonoBehaviour
	{
		private const string HUD_ANIM_IN = "HUDAnimSectionIn";
		private const string HUD_ANIM_OUT = "HUDAnimSectionOut";
		private const string HUD_ANIM_IN_COLOR = "HUDAnimSectionInColor";
		private const string HUD_ANIM_OUT_COLOR = "HUDAnimSectionOutColor";
		private const string HUD_ANIM_IN_PANEL = "HUDAnimSectionInPanel";
		private const string HUD_ANIM_OUT_PANEL = "HUDAnimSectionOutPanel";

		[SerializeField]
		private Animation regionAnimation;
		private AnimationClip inClip;
		private AnimationClip outClip;

		public bool IsActive { get; private set; }

		public abstract void Dispose();

		public virtual void Init()
		{
			SetRegionActive(true);
			inClip = GetClip(HUD_ANIM_IN, HUD_ANIM_IN_COLOR, HUD_ANIM_IN_PANEL);
			outClip = GetClip(HUD_ANIM_OUT, HUD_ANIM_OUT_COLOR, HUD_ANIM_OUT_PANEL);
			inClip.SampleAnimation(gameObject, 0.0f);
		}

		public virtual void Show(bool immediate = false)
		{
			if (IsActive || !Unlocked())
			{
				return;
			}

			IsActive = true;
			if (immediate)
			{
				regionAnimation.Stop();
				outClip.SampleAnimation(gameObject, 0.0f);
			}
			else
			{
				regionAnimation.Play(inClip.name);
			}
		}

		public void Hide(bool immediate = false)
		{
			if (!IsActive)
			{
				return;
			}

			IsActive = false;
			if (immediate)
			{
				regionAnimation.Stop();
				inClip.SampleAnimation(gameObject, 0.0f);
			}
			else
			{
				regionAnimation.Play(outClip.name);
			}
		}

		protected abstract bool Unlocked();

		protected abstract void SetRegionActive(bool active);

		/// <summary>
		/// Names are tried in the order given, and the first clip the Animation holds is returned.
		/// If it holds none of them, the result is null.
		/// </summary>
		private AnimationClip GetClip(params string[] clipNames)
		{
			foreach (string clipName in clipNames)
			{
				AnimationClip clip = regionAnimation.GetClip(clipName);
				if (clip != null)
				{
					return clip;
				}
			}
			return null;
		}
	}
}
