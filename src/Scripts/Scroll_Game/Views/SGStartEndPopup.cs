/*
 * Shows and dismisses a start or end popup for the scroll game. Show stores the points, writes
 * them into the label, registers any UIPanel with the PanelManager, activates the object and plays
 * the intro transition. OnDismiss hides the popup, plays the dismiss sound and calls the
 * completion callback once. Hiding unregisters the panel and deactivates the object when the outro
 * transition finishes, or straight away if no transition is set.
 */
using UnityEngine;
using System;
using Kitty;
using Kitty.Managers;
using Kitty.UI;

namespace Kitty.ScrollGame
{
  public class SGStartEndPopup : MonoBehaviour
  {
    [SerializeField] MenuTransition menuTransition;

    [SerializeField] TMPro.TextMeshPro pointsLabel;
    [SerializeField] UILayout pointsLayout;
    [SerializeField] TextWidgetSizeSetter sizeSetter;
    [SerializeField] string pointsStringReplacement = "x{0}";

    [SerializeField] AudioClip onDismiss;

    Action onComplete;

    long accruedPoints;

    public virtual void Show(Action onComplete, long accruedPoints = 0)
    {
      this.accruedPoints = accruedPoints;
      InitView();
      TryRegisterPanel();
      this.onComplete = onComplete;

      gameObject.SetActive(true);
      if (menuTransition != null)
      {
        menuTransition.TransitionIn(null);
      }
    }

    protected virtual void InitView()
    {
      if (pointsLabel != null && !string.IsNullOrEmpty(pointsStringReplacement))
      {
        // Only the literal {0} is replaced; string.Format is not used. With the default x{0} and
        // 250 points, the label reads x250.
        pointsLabel.text = pointsStringReplacement.Replace("{0}", accruedPoints.ToString());
        if (pointsLayout != null && sizeSetter != null)
        {
          sizeSetter.SetWidgetToTextSize();
          pointsLayout.Reposition();
        }
      }
    }

    public void Hide()
    {
      if (menuTransition != null)
      {
        menuTransition.TransitionOut(OnHideTransitionComplete);
      }
      else
      {
        OnHideTransitionComplete();
      }
    }

    protected void TryRegisterPanel()
    {
      UIPanel panel = GetComponent<UIPanel>();
      if (panel != null)
      {
        PanelManager.AddPanel(panel, false, false);
      }
    }

    protected void TryUnregisterPanel()
    {
      UIPanel panel = GetComponent<UIPanel>();
      if (panel != null)
      {
        PanelManager.RemovePanel(panel);
      }
    }

    void OnHideTransitionComplete()
    {
      TryUnregisterPanel();
      gameObject.SetActive(false);
    }

    void OnDestroy()
    {
      onComplete = null;
    }

    public void OnDismiss()
    {
      Hide();

      if (onDismiss != null)
      {
        AudioManager.PlayAudioDirect(onDismiss);
      }

      if (onComplete != null)
      {
        // The callback is cleared before it runs, so a second dismiss, or a dismiss from inside
        // the callback, does not fire it again.
        Action onCompleteCallback = onComplete;
        onComplete = null;
        onCompleteCallback();
      }
    }
  }
}
