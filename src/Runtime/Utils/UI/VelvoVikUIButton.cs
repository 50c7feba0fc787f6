/*
 * UIButton subclass that hands each state change to the VelvoVikUIButtonStateMachine on the same
 * object, which plays the press and release animations. It ignores hover and turns a Pressed state
 * into Normal once the touch has dragged out. A click can be held back by the state machine's
 * DelayToClickTime. During that delay UIButton.current is this button, which blocks other clicks
 * and this button's state changes until the delayed onClick runs or the button is disabled.
 */
using UnityEngine;
using Kitty;

namespace Kitty.UI
{
    [RequireComponent(typeof(VelvoVikUIButtonStateMachine))]
    [RequireComponent(typeof(UIWidget))]
    [RequireComponent(typeof(BoxCollider))]
    public class VelvoVikUIButton : UIButton
    {
        /// <summary>
        /// Looked up on first use and cached.
        /// </summary>
        private VelvoVikUIButtonStateMachine velvoVikUIButtonStateMachine;
        public VelvoVikUIButtonStateMachine VelvoVikUIButtonStateMachine
        {
            get
            {
                if (velvoVikUIButtonStateMachine == null)
                {
                    velvoVikUIButtonStateMachine = GetComponent<VelvoVikUIButtonStateMachine>();
                }
                return velvoVikUIButtonStateMachine;
            }
        }

        /// <summary>
        /// Set when a drag-out happens during a press, and cleared on release.
        /// </summary>
        private bool hasDraggedOut = false;

        private bool isPressed = false;

        private void Start()
        {
            tweenTarget = gameObject;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Puts the button into Normal immediately on each enable.
            SetState(UIButtonColor.State.Normal, true);
        }

        protected override void OnDisable()
        {
            // Cancels a pending delayed click and releases UIButton.current if this button held
            // it.
            LeanTween.cancel(gameObject);
            if (UIButton.current == this)
            {
                UIButton.current = null;
            }
            base.OnDisable();
        }

        protected override void OnHover(bool isOver)
        {
        }

        public override void SetState(UIButtonColor.State state, bool immediate)
        {
            // State changes are ignored while this button's delayed click is pending.
            if (UIButton.current == this)
            {
                return;
            }

            if (state == UIButtonColor.State.Pressed && hasDraggedOut)
            {
                state = UIButtonColor.State.Normal;
            }

            VelvoVikUIButtonStateMachine.HandleStateChange(state);

            base.SetState(state, immediate);
        }

        protected override void OnClick()
        {
            // Skips the click while any button holds UIButton.current, when the button is
            // disabled, or for touch IDs -2 and -3, which NGUI uses for the right and middle mouse
            // buttons.
            if (UIButton.current == null && isEnabled && UICamera.currentTouchID != -2 && UICamera.currentTouchID != -3)
            {
                float delayTime = 0f;
                if (velvoVikUIButtonStateMachine != null && velvoVikUIButtonStateMachine.DelayToClick)
                {
                    delayTime = velvoVikUIButtonStateMachine.DelayToClickTime;
                }

                if (delayTime <= 0f)
                {
                    base.OnClick();
                }
                else
                {
                    // Takes the global current slot for the length of the delay. Any earlier
                    // delayed call on this object is cancelled first.
                    UIButton.current = this;

                    LeanTween.cancel(this.gameObject);
                    LeanTween.delayedCall(this.gameObject, delayTime, () =>
                    {
                        EventDelegate.Execute(this.onClick);
                        UIButton.current = null;
                    });
                }
            }
        }

        protected override void OnPress(bool isPressed)
        {
            base.OnPress(isPressed);
            this.isPressed = isPressed;
            if (!isPressed)
            {
                hasDraggedOut = false;
            }
        }

        protected override void OnDragOut()
        {
            base.OnDragOut();
            if (isPressed)
            {
                hasDraggedOut = true;
            }
        }
    }
}
