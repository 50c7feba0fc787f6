/*
 * Shows feedback for a rejected action: every call spawns a floating popup under instancesParent,
 * and calls with CTA parameters also show a call-to-action popup. Each spawned panel is added to
 * PanelManager, then removed with its object destroyed when the popup finishes animating or the
 * CTA is hidden. Only one CTA is tracked, along with its action type, so repeats of that type
 * refresh it instead of stacking.
 */
using System;
using UnityEngine;

using Kitty.Managers;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// The nullable members are optional; only CtaParams is checked here, and the whole struct is
    /// passed to the popup's Init.
    /// </summary>
    public struct InvalidActionParams
    {
        public InvalidActionType Type {get; set;}
        public Vector2? UIPosition {get; set;}
        public Vector3? WorldAnchor {get; set;}
        public string FloatingText {get; set;}
        public InvalidActionCtaParams? CtaParams { get; set; }
    }
    
    [RequireComponent(typeof(UIWidget))]
    public class InvalidActionManager : MonoBehaviour
    {
        [Header("UI Variables")]
        
        [Tooltip("Prefab used for floating text")]
        [SerializeField]
        private InvalidActionFloatingPopup floatingPopupPrefab;

        [Tooltip("Prefab used for CTA popups")]
        [SerializeField]
        private InvalidActionCta ctaPrefab;
        
        [SerializeField]
        [Tooltip("Parent object that owns spawned instances")]
        private GameObject instancesParent;
        
        /// <summary>
        /// The CTA shown last and the type it was shown for; nothing here clears currentCta when it
        /// hides.
        /// </summary>
        private InvalidActionCta currentCta;
        private InvalidActionType currentTypeForCta;

        public void ShowInvalidAction(InvalidActionParams invalidActionParams)
        {
            ShowFloatingPopup(invalidActionParams);
            if (invalidActionParams.CtaParams != null)
            {
                ShowCta(invalidActionParams.Type, invalidActionParams.CtaParams.Value);
            }
        }

        private void ShowFloatingPopup(InvalidActionParams invalidActionParams)
        {
            var floatingPopup = NGUITools.AddChild(instancesParent, floatingPopupPrefab.gameObject).GetComponent<InvalidActionFloatingPopup>();
            var floatingPopupPanel = floatingPopup.GetComponent<UIPanel>();
            PanelManager.AddPanel(floatingPopupPanel);
            floatingPopup.AnimationComplete += (sender, e) =>
            {
                PanelManager.RemovePanel(floatingPopupPanel);
                UnityEngine.Object.Destroy(floatingPopup.gameObject);
            };
            floatingPopup.Init(invalidActionParams);
        }
        
        private void ShowCta(InvalidActionType type, InvalidActionCtaParams ctaParams)
        {
            if (currentCta != null)
            {
                // For the same type, the CTA stays: its panel is removed and re-added with
                // PanelManager, its hold time is renewed, and no new instance is made.
                if (currentTypeForCta == type)
                {
                    var currentCtaPanel = currentCta.GetComponent<UIPanel>();
                    PanelManager.RemovePanel(currentCtaPanel);
                    PanelManager.AddPanel(currentCtaPanel);
                    currentCta.RenewHoldTime();
                    return;
                }
                
                // A different type hides the old CTA, whose own Hidden handler does the cleanup
                // when raised, and the new instance then replaces it in currentCta.
                currentCta.Hide();
            }
            
            var ctaInstance = NGUITools.AddChild(instancesParent, ctaPrefab.gameObject).GetComponent<InvalidActionCta>();
            var ctaPanel = ctaInstance.GetComponent<UIPanel>();
            PanelManager.AddPanel(ctaPanel);
            ctaInstance.Hidden += (sender, e) =>
            {
                PanelManager.RemovePanel(ctaPanel);
                ctaInstance.Dispose();
                UnityEngine.Object.Destroy(ctaInstance.gameObject);
            };
            currentCta = ctaInstance;
            currentTypeForCta = type;
            ctaInstance.Init(ctaParams);
        }
    }
}
