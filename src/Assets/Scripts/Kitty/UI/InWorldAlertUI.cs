/*
 * Shows and hides an alert that tracks a world object: Init hands the target and offset to the
 * follow component, and Show and Hide fade it through the alpha tween, with the visible flag
 * turning repeated calls into no-ops.
 */
using Core;
using UnityEngine;
using Core.Utils;
using Kitty.Utils;
using Core.AssetManager;

namespace Kitty.UI
{
public class InWorldAlertUI : MonoBehaviour
{
	public const string ALERT_ASSET_ID = "InWorldAlert";

	[SerializeField] private AutoFollowPositionUI autoFollowPositionUI;
    [SerializeField] private TweenAlpha tweenAlpha;

    /// <summary>
    /// Starts false, so the first Hide does nothing and the first Show plays the tween in reverse.
    /// </summary>
    private bool visible;

    public GameObject FollowTarget()
    {
        return autoFollowPositionUI.FollowTarget;
    }

	/// <summary> Initializes the alert with an offset from the gameObject it's following </summary>
    public void Init(GameObject followTarget, Vector3 offset)
    {
        autoFollowPositionUI.WorldSpaceFollowOffset = offset;
        autoFollowPositionUI.FollowTarget = followTarget;
    }

    public void Dispose()
    {
    }

    public void Hide()
    {
        if (!visible)
        {
            return;
        }
        visible = false;
        tweenAlpha.PlayForward();
    }

    public void Show()
    {
        if (visible)
        {
            return;
        }
        visible = true;
        tweenAlpha.PlayReverse();
    }
}
}
