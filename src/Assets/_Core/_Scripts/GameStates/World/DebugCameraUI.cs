/*
 * Connects the debug camera's on-screen controls to a DebugCamera. Init finds the field-of-view
 * slider and its value label by child path and syncs them from the camera. The button, slider and
 * checkbox handlers forward to the camera or record whether drags translate. Exit is only raised
 * as an event for other code to handle.
 */
using System;
using Core;
using UnityEngine;

namespace Kitty.GameStates.World
{
    public class DebugCameraUI : MonoBehaviour
    {
        private Transform cachedTranform;
        private DebugCamera debugCamera;

        private UISlider fovSlider;
        private UILabel fovValueLabel;

        private bool shouldDragTranslate = true;

        public bool ShouldDragTranslate
        {
            get
            {
                return shouldDragTranslate;
            }
        }

        public event Action OnExitDebugCameraEvent;

        public void Init(DebugCamera debugCamera)
        {
            cachedTranform = transform;

            this.debugCamera = debugCamera;

            fovSlider = cachedTranform.FindChildComponent<UISlider>("FOVSlider");
            fovValueLabel = cachedTranform.FindChildComponent<UILabel>("FOVSlider/Thumb/ValueLabel");

            // InverseLerp over the camera's FOV range turns, for example, 90 degrees in 1..179
            // into slider value 0.5. N0 shows the angle as a whole number.
            fovSlider.value = Mathf.InverseLerp(debugCamera.FOVRange.min, debugCamera.FOVRange.max, debugCamera.Camera.fieldOfView);
            fovValueLabel.text = debugCamera.Camera.fieldOfView.ToString("N0");
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void OnExitButtonClicked()
        {
            if (OnExitDebugCameraEvent != null)
            {
                OnExitDebugCameraEvent();
            }
        }

        public void OnResetButtonClicked()
        {
            debugCamera.Reset();
        }

        public void OnSetToWorldCameraButton()
        {
            debugCamera.SetToWorldCamera();
        }

        public void OnFOVSliderValueChanged(float value)
        {
            debugCamera.SetFOV(value);
            fovValueLabel.text = debugCamera.Camera.fieldOfView.ToString("N0");
        }

        public void OnTranslateCheckbox()
        {
            // The translate and rotate toggles set the same flag in opposite senses, so checking
            // rotate makes drags rotate.
            shouldDragTranslate = UIToggle.current.value;
        }

        public void OnRotateCheckbox()
        {
            shouldDragTranslate = !UIToggle.current.value;
        }
    }
}
