// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode: input state that the host (UnityEngine.StandIn.InputState) sets each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        S = 115,
        W = 119,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        /// <summary>Screen position in pixels, origin at the bottom left.</summary>
        public Vector2 position { get; set; }
        /// <summary>The movement since the previous frame.</summary>
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Unity's default sensitivity of the "Mouse X" and "Mouse Y" axes.
        private const float MouseAxisSensitivity = 0.1f;

        internal static readonly bool[] mouseHeld = new bool[3];
        internal static readonly bool[] mouseDown = new bool[3];
        internal static readonly bool[] mouseUp = new bool[3];
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static Vector3 mousePositionValue;
        internal static Vector2 mouseDelta;
        internal static Vector2 scrollDelta;
        internal static Vector3 accelerationValue;

        /// <summary>Pointer position in screen pixels (z is 0), origin at the bottom left.</summary>
        public static Vector3 mousePosition { get { return mousePositionValue; } }
        public static Vector2 mouseScrollDelta { get { return scrollDelta; } }
        public static Vector3 acceleration { get { return accelerationValue; } }

        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Count)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return touchList[index];
        }

        public static bool GetMouseButton(int button) { return IsButton(button) && mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return IsButton(button) && mouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return IsButton(button) && mouseUp[button]; }

        public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

        /// <summary>"Mouse X" and "Mouse Y": the pointer's movement this frame, scaled like Unity's default axes.</summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return mouseDelta.x * MouseAxisSensitivity;
                case "Mouse Y": return mouseDelta.y * MouseAxisSensitivity;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static bool IsButton(int button)
        {
            if (button < 0 || button > 6)
            {
                throw new ArgumentException("Invalid mouse button index.");
            }
            return button < mouseHeld.Length;
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>
    /// What the host (the player program) uses to feed input to UnityEngine.Input. Presses and releases take effect
    /// at once; the Down/Up edges, the mouse movement and the scroll last until EndFrame, which the engine loop calls
    /// after each frame. Touches stay on the screen like fingers: after each frame the ended or cancelled ones go
    /// away and the others become Stationary.
    /// </summary>
    public static class InputState
    {
        public static void SetMousePosition(Vector2 position)
        {
            Vector2 old = Input.mousePositionValue;
            Input.mouseDelta += position - old;
            Input.mousePositionValue = new Vector3(position.x, position.y, 0f);
        }

        /// <summary>Button 0 is the left button, 1 the right, 2 the middle.</summary>
        public static void PressMouseButton(int button, Vector2 position)
        {
            SetMousePosition(position);
            if (!Input.mouseHeld[button])
            {
                Input.mouseHeld[button] = true;
                Input.mouseDown[button] = true;
            }
        }

        public static void ReleaseMouseButton(int button, Vector2 position)
        {
            SetMousePosition(position);
            if (Input.mouseHeld[button])
            {
                Input.mouseHeld[button] = false;
                Input.mouseUp[button] = true;
            }
        }

        public static void Scroll(Vector2 delta)
        {
            Input.scrollDelta += delta;
        }

        public static void PressKey(KeyCode key)
        {
            if (Input.keysHeld.Add(key))
            {
                Input.keysDown.Add(key);
            }
        }

        public static void ReleaseKey(KeyCode key)
        {
            if (Input.keysHeld.Remove(key))
            {
                Input.keysUp.Add(key);
            }
        }

        /// <summary>Replaces all touches with these ones for the coming frame.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input.touchList.Clear();
            Input.touchList.AddRange(touches);
        }

        public static void BeginTouch(int fingerId, Vector2 position)
        {
            Touch touch = new Touch();
            touch.fingerId = fingerId;
            touch.position = position;
            touch.tapCount = 1;
            touch.phase = TouchPhase.Began;
            int index = Input.touchList.FindIndex(t => t.fingerId == fingerId);
            if (index >= 0)
            {
                Input.touchList[index] = touch;
            }
            else
            {
                Input.touchList.Add(touch);
            }
        }

        public static void MoveTouch(int fingerId, Vector2 position)
        {
            UpdateTouch(fingerId, position, TouchPhase.Moved);
        }

        public static void EndTouch(int fingerId, Vector2 position)
        {
            UpdateTouch(fingerId, position, TouchPhase.Ended);
        }

        public static void SetAcceleration(Vector3 acceleration)
        {
            Input.accelerationValue = acceleration;
        }

        /// <summary>Called by the engine loop after each frame: clears the Down/Up edges, movement and scroll, and ages the touches.</summary>
        public static void EndFrame()
        {
            Array.Clear(Input.mouseDown, 0, Input.mouseDown.Length);
            Array.Clear(Input.mouseUp, 0, Input.mouseUp.Length);
            Input.keysDown.Clear();
            Input.keysUp.Clear();
            Input.mouseDelta = Vector2.zero;
            Input.scrollDelta = Vector2.zero;
            Input.touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < Input.touchList.Count; i++)
            {
                Touch touch = Input.touchList[i];
                touch.phase = TouchPhase.Stationary;
                touch.deltaPosition = Vector2.zero;
                Input.touchList[i] = touch;
            }
        }

        /// <summary>Releases everything: no buttons, keys or touches, the pointer at (0, 0).</summary>
        public static void Reset()
        {
            Array.Clear(Input.mouseHeld, 0, Input.mouseHeld.Length);
            Input.keysHeld.Clear();
            Input.touchList.Clear();
            Input.mousePositionValue = Vector3.zero;
            Input.accelerationValue = Vector3.zero;
            EndFrame();
        }

        private static void UpdateTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            int index = Input.touchList.FindIndex(t => t.fingerId == fingerId);
            if (index < 0)
            {
                throw new InvalidOperationException("No touch with finger " + fingerId + " is down.");
            }
            Touch touch = Input.touchList[index];
            touch.deltaPosition += position - touch.position;
            touch.position = position;
            if (touch.phase != TouchPhase.Began || phase == TouchPhase.Ended)
            {
                touch.phase = phase;
            }
            Input.touchList[index] = touch;
        }
    }
}
