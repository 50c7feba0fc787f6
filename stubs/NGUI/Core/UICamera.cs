// Stand-in for NGUI's UICamera: reads the pointer each frame, raycasts the UI and sends NGUI's event messages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    /// <summary>UI cameras pick the hit widget with the highest depth; world cameras pick the nearest hit.</summary>
    public enum EventType
    {
        /// <summary>
        /// Only the 3D event types exist in this stub; NGUI's UICamera also has World_2D and UI_2D,
        /// which raycast against 2D physics.
        /// </summary>
        World_3D,
        UI_3D
    }

    /// <summary>The state of the mouse (ids -1 left, -2 right, -3 middle) or of one touch (its finger id).</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 lastPos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject last;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public float pressTime;
        public float clickTime;
        public bool dragStarted;
        internal bool longPressed;
    }

    public delegate void VoidDelegate(GameObject go);

    public delegate void BoolDelegate(GameObject go, bool state);

    public static VoidDelegate onClick;
    public static VoidDelegate onDragStart;
    public static BoolDelegate onPress;

    /// <summary>The enabled event cameras, highest camera depth first after sorting.</summary>
    public static readonly List<UICamera> list = new List<UICamera>();

    /// <summary>Receives the events of presses that hit nothing.</summary>
    public static GameObject fallThrough;

    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -100;
    public static UICamera current;
    public static Camera currentCamera;
    public static Vector2 lastEventPosition;
    public static readonly List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
    public static int dragCount;

    public EventType eventType = EventType.UI_3D;
    public LayerMask eventReceiverMask = -1;
    public bool useMouse = true;
    public bool useTouch = true;
    public float tooltipDelay = 1f;
    public float mouseDragThreshold = 4f;
    public float touchDragThreshold = 40f;

    private static readonly MouseOrTouch[] mMouse = { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
    private static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
    private static GameObject mSelected;
    private static GameObject mHover;
    private static Vector2 mHoverPos = new Vector2(float.NaN, float.NaN);
    private static int mLastFrame = -1;
    private Camera mCam;

    public Camera cachedCamera
    {
        get
        {
            if (mCam == null)
            {
                mCam = GetComponent<Camera>();
            }
            return mCam;
        }
    }

    /// <summary>The event camera that processes input (the one with the highest camera depth).</summary>
    public static UICamera eventHandler
    {
        get
        {
            SortList();
            return list.Count > 0 ? list[0] : null;
        }
    }

    public static Camera mainCamera
    {
        get
        {
            UICamera handler = eventHandler;
            return handler != null ? handler.cachedCamera : null;
        }
    }

    /// <summary>The object last pressed; changing it sends OnSelect(false) to the old one and OnSelect(true) to the new one.</summary>
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value)
            {
                return;
            }
            GameObject old = mSelected;
            mSelected = value;
            Notify(old, "OnSelect", false);
            Notify(value, "OnSelect", true);
        }
    }

    public static MouseOrTouch GetTouch(int id, bool createIfMissing = false)
    {
        if (id < 0)
        {
            return -id - 1 < mMouse.Length ? mMouse[-id - 1] : null;
        }
        MouseOrTouch touch;
        if (!mTouches.TryGetValue(id, out touch) && createIfMissing)
        {
            touch = new MouseOrTouch();
            mTouches[id] = touch;
        }
        return touch;
    }

    /// <summary>Sends the message to an active object; objects without a receiver ignore it.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (NGUITools.GetActive(go))
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }

    protected virtual void OnEnable()
    {
        if (!list.Contains(this))
        {
            list.Add(this);
        }
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }

    /// <summary>The event handler processes the touches, or else the mouse, once per frame.</summary>
    protected virtual void Update()
    {
        // This stub processes only touches and the mouse; NGUI's UICamera also handles keyboard
        // and controller input and sends OnKey and navigation events.
        if (eventHandler != this || Time.frameCount == mLastFrame)
        {
            return;
        }
        mLastFrame = Time.frameCount;
        current = this;
        if (useTouch && Input.touchCount > 0)
        {
            ProcessTouches();
        }
        else if (useMouse)
        {
            ProcessMouse();
        }
    }

    private void ProcessTouches()
    {
        foreach (Touch touch in Input.touches)
        {
            bool up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            bool down = touch.phase == TouchPhase.Began || (up && GetTouch(touch.fingerId) == null);
            MouseOrTouch t = GetTouch(touch.fingerId, true);
            t.lastPos = down ? touch.position : t.pos;
            t.pos = touch.position;
            t.delta = t.pos - t.lastPos;
            ProcessTouch(t, touch.fingerId, down, up);
            if (up)
            {
                mTouches.Remove(touch.fingerId);
            }
        }
    }

    private void ProcessMouse()
    {
        Vector2 pos = Input.mousePosition;
        bool anyPressed = false;
        for (int button = 0; button < mMouse.Length; ++button)
        {
            MouseOrTouch t = mMouse[button];
            bool down = Input.GetMouseButtonDown(button);
            bool up = Input.GetMouseButtonUp(button);
            t.lastPos = down ? pos : t.pos;
            t.pos = pos;
            t.delta = t.pos - t.lastPos;
            if (down || up || t.pressed != null)
            {
                ProcessTouch(t, -1 - button, down, up);
            }
            anyPressed |= t.pressed != null;
        }

        // Hover follows the mouse while no button is held.
        if (!anyPressed && pos != mHoverPos)
        {
            mHoverPos = pos;
            GameObject over = Raycast(pos, out Camera _);
            if (over != mHover)
            {
                Notify(mHover, "OnHover", false);
                mHover = over;
                Notify(mHover, "OnHover", true);
            }
        }

        float scroll = Input.mouseScrollDelta.y;
        if (scroll != 0f)
        {
            Notify(mHover != null ? mHover : Raycast(pos, out Camera _), "OnScroll", scroll);
        }
    }

    private void ProcessTouch(MouseOrTouch t, int id, bool down, bool up)
    {
        currentTouch = t;
        currentTouchID = id;
        lastEventPosition = t.pos;
        t.last = t.current;
        t.current = Raycast(t.pos, out Camera hitCam);
        currentCamera = hitCam != null ? hitCam : cachedCamera;

        if (down)
        {
            Press(t, id);
        }
        else if (t.pressed != null)
        {
            Move(t, id);
        }
        if (up)
        {
            Release(t);
        }
        currentTouch = null;
        currentTouchID = -100;
    }

    private static void Press(MouseOrTouch t, int id)
    {
        t.pressed = t.current;
        t.dragged = t.current;
        // In this stub, press and click times come from Time.time, so they follow Time.timeScale;
        // NGUI's UICamera uses its own unscaled real time.
        t.pressTime = Time.time;
        t.totalDelta = Vector2.zero;
        t.dragStarted = false;
        t.longPressed = false;
        if (id >= 0 && !activeTouches.Contains(t))
        {
            activeTouches.Add(t);
        }
        onPress?.Invoke(t.pressed, true);
        Notify(t.pressed, "OnPress", true);
        if (id == -1 || id >= 0)
        {
            selectedObject = t.pressed;
        }
    }

    // While pressed: a drag starts past the threshold and then follows the pointer; a still press becomes a long press.
    private void Move(MouseOrTouch t, int id)
    {
        if (t.delta != Vector2.zero)
        {
            t.totalDelta += t.delta;
            float threshold = id < 0 ? mouseDragThreshold : touchDragThreshold;
            if (!t.dragStarted && t.totalDelta.sqrMagnitude > threshold * threshold)
            {
                t.dragStarted = true;
                ++dragCount;
                onDragStart?.Invoke(t.dragged);
                Notify(t.dragged, "OnDragStart", null);
            }
            if (t.dragStarted)
            {
                if (t.last != t.current)
                {
                    Notify(t.last, "OnDragOut", null);
                    Notify(t.current, "OnDragOver", null);
                }
                Notify(t.dragged, "OnDrag", t.delta);
            }
        }
        // This stub uses tooltipDelay to time the long press and never sends OnTooltip; NGUI's
        // UICamera sends OnTooltip to the hovered object once tooltipDelay has passed.
        if (!t.dragStarted && !t.longPressed && Time.time - t.pressTime > tooltipDelay)
        {
            t.longPressed = true;
            Notify(t.pressed, "OnLongPress", null);
        }
    }

    // Release: the drag ends, the press ends, and a press released over its object without a drag or a long press is a click.
    private static void Release(MouseOrTouch t)
    {
        GameObject pressed = t.pressed;
        if (pressed != null)
        {
            if (t.dragStarted)
            {
                dragCount = Mathf.Max(0, dragCount - 1);
                // A finished drag sends only OnDragEnd in this stub; NGUI's UICamera also sends
                // OnDrop, with the dragged object, to the object under the pointer.
                Notify(t.dragged, "OnDragEnd", null);
            }
            onPress?.Invoke(pressed, false);
            Notify(pressed, "OnPress", false);
            if (!t.dragStarted && !t.longPressed && pressed == t.current)
            {
                // This stub never sends OnDoubleClick; NGUI's UICamera sends it when a click on
                // the same touch follows the previous click within about 0.35 seconds.
                t.clickTime = Time.time;
                onClick?.Invoke(pressed);
                Notify(pressed, "OnClick", null);
            }
        }
        t.pressed = null;
        t.dragged = null;
        t.dragStarted = false;
        activeTouches.Remove(t);
    }

    /// <summary>A press and release on go at the screen point, as the left mouse button would deliver them.</summary>
    internal static void DeliverClick(GameObject go, Vector2 pos, Camera cam)
    {
        MouseOrTouch t = mMouse[0];
        current = eventHandler != null ? eventHandler : current;
        currentCamera = cam != null ? cam : currentCamera;
        currentTouch = t;
        currentTouchID = -1;
        lastEventPosition = pos;
        t.lastPos = pos;
        t.pos = pos;
        t.delta = Vector2.zero;
        t.last = go;
        t.current = go;
        Press(t, -1);
        Release(t);
        currentTouch = null;
        currentTouchID = -100;
    }

    /// <summary>Forgets all pointer state, selection, delegates and the fall-through object.</summary>
    internal static void ResetState()
    {
        onClick = null;
        onDragStart = null;
        onPress = null;
        fallThrough = null;
        currentTouch = null;
        currentTouchID = -100;
        current = null;
        currentCamera = null;
        lastEventPosition = Vector2.zero;
        activeTouches.Clear();
        dragCount = 0;
        mTouches.Clear();
        for (int i = 0; i < mMouse.Length; ++i)
        {
            mMouse[i] = new MouseOrTouch();
        }
        mSelected = null;
        mHover = null;
        mHoverPos = new Vector2(float.NaN, float.NaN);
        mLastFrame = -1;
    }

    // The object under the screen point for the first event camera that hits something, else the fall-through object.
    private static GameObject Raycast(Vector2 pos, out Camera hitCam)
    {
        SortList();
        foreach (UICamera uc in list)
        {
            Camera cam = uc != null ? uc.cachedCamera : null;
            if (cam == null || !cam.enabled || !uc.gameObject.activeInHierarchy)
            {
                continue;
            }
            Vector3 vp = cam.ScreenToViewportPoint(pos);
            if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f)
            {
                continue;
            }
            RaycastHit[] hits = Physics.RaycastAll(cam.ScreenPointToRay(pos), cam.farClipPlane - cam.nearClipPlane,
                cam.cullingMask & uc.eventReceiverMask);
            GameObject best = null;
            int bestDepth = int.MinValue;
            foreach (RaycastHit hit in hits)
            {
                GameObject go = hit.collider.gameObject;
                if (uc.eventType == EventType.World_3D)
                {
                    best = go;
                    break;
                }
                UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
                if (panel != null && !panel.IsVisible(hit.point))
                {
                    continue;
                }
                int depth = RaycastDepth(go);
                if (best == null || depth > bestDepth)
                {
                    best = go;
                    bestDepth = depth;
                }
            }
            if (best != null)
            {
                hitCam = cam;
                return best;
            }
        }
        hitCam = null;
        return fallThrough;
    }

    // The object's widget depth, or the lowest depth of the widgets below it; objects without widgets come last.
    private static int RaycastDepth(GameObject go)
    {
        UIWidget w = go.GetComponent<UIWidget>();
        if (w != null)
        {
            return w.raycastDepth;
        }
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        return widgets.Length > 0 ? widgets.Min(x => x.raycastDepth) : int.MinValue;
    }

    private static void SortList()
    {
        if (list.Count > 1)
        {
            List<UICamera> sorted = list.OrderByDescending(c => c.cachedCamera != null ? c.cachedCamera.depth : float.MinValue).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
