using UnityEngine;

namespace Kitty.UI.Popup
{
	/// <summary>Fades the popup's panel from the definition's "from" alpha to its "to" alpha over its duration.</summary>
	public class TweenAlphaTransition : BaseTransition
	{
		public override void Begin()
		{
			GameObject target = targetPopup.gameObject;
			TweenAlpha tween = target.GetComponent<TweenAlpha>();
			if (tween == null)
			{
				tween = target.AddComponent<TweenAlpha>();
			}
			tween.from = popupTransitionDef.From;
			tween.to = popupTransitionDef.To;
			tween.duration = popupTransitionDef.Duration;
			tween.tweenFactor = 0f;
			tween.SetOnFinished(Complete);
			tween.PlayForward();
		}
	}
}
