/*
 * Shows a centred on-screen box with a smoothed frame time and frame rate when enabled; Update
 * keeps the average current every frame and OnGUI draws it, with a close button that turns the
 * display off.
 */
using UnityEngine;

namespace Kitty.Utils
{
    public class ProfilerDisplay : MonoBehaviour
    {
        private float deltaTime;
        private float framesPerSecond;
        private float frameMilliseconds;
        private int numVisibleObjects;

        private bool showDisplay;
        public bool ShowDisplay
        {
            get{ return showDisplay; }
            set{ showDisplay = value; }
        }

        public void Update()
        {
            // Moves the average 10% toward the latest frame time: from 0.020 s with a 0.030 s
            // frame it becomes 0.021 s, shown as 21.0 ms and 48 fps.
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
            frameMilliseconds = deltaTime * 1000.0f;
            framesPerSecond = 1.0f / deltaTime;
        }

        private void OnGUI()
        {
            if (!showDisplay)
            {
                return;
            }

            // Cached Metrics
            int w = Screen.width; 
            int h = Screen.height;

            GUIStyle style = new GUIStyle();

            // Setup Rect
            float rectWidth = w / 2f;
            float rectHeight = h / 1.5f;
            // The box is half the screen wide and two thirds high, centred; text starts 10 px in
            // and 30 px down, below the box title.
            Rect rect = new Rect(w / 2 - rectWidth / 2, h / 2 - rectHeight / 2, rectWidth, rectHeight);
            Rect textRect = new Rect(rect);
            textRect.x += 10;
            textRect.y += 30;

            // Setup Styles
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = 15;
            style.normal.textColor = new Color(0f, 1f, 0f, 1.0f);

            string textString = string.Format("({1:0.} fps) {0:0.0} ms/frame", frameMilliseconds, framesPerSecond);
            GUI.Box(rect, "Profiler Stats");
            GUI.Label(textRect, textString, style);

            // Write close button
            GUIStyle closeStyle = new GUIStyle();
            closeStyle.alignment = TextAnchor.UpperRight;
            closeStyle.fontSize = 45;

            // A square button as wide as the 45 px font, in the box's top-right corner.
            Rect closeRect = new Rect(rect.x + rect.width - closeStyle.fontSize, rect.y, closeStyle.fontSize, closeStyle.fontSize);
            closeStyle.normal.textColor = new Color(1f, 0f, 0f, 1.0f);
            if (GUI.Button(closeRect, "X", closeStyle))
            {
                ShowDisplay = false;
            }
        }

        public void ToggleDisplay()
        {
            showDisplay = !showDisplay;
        }
    }
}
