/*
 * Receives the pointer, drag, key and scroll callbacks that UICamera delivers to this object and
 * turns each into an InputEventInfo raised through the static InputEvent. Most snapshots read
 * their position from UICamera.currentTouch at the moment of the callback. Awake registers the
 * component as UICamera's fall-through target, so input that hits no other collider ends up here.
 * Separately, Update polls Escape every frame and passes it to the back-button handlers held in
 * backButtonEvent. Read-only properties expose UICamera state to callers.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.data;
using UnityEngine;
using gs.log;

namespace Core
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Subscribers get the event type twice: as the first argument and in info.EventType, and
        /// the two always hold the same value.
        /// </summary>
        public delegate void InputEventHandler(InputEvents inputEvent, InputEventInfo info);
        /// <summary>
        /// Because the event is static, subscriptions do not depend on which instance exists. It is
        /// null with no subscribers, which DispatchEvent checks before raising it.
        /// </summary>
        public static event InputEventHandler InputEvent;

        static readonly gs.log.Logger logger = LoggerFactory.GetLogger<InputManager>();

        /// <summary>
        /// Set in Awake, so if several components exist, the last one to wake wins.
        /// </summary>
        public static InputManager Instance;

        public bool Enabled = true;

        void Awake()
        {
            Instance = this;

            // With fallThrough set, UICamera sends this object any press, drag, click or scroll
            // that lands on no other collider.
            UICamera.fallThrough = this.gameObject;
        }

        public enum TouchType { Touch1, Touch2Scale, Touch3MoveComanders }

        /// <summary>
        /// Fields that a factory does not set keep their defaults. For example, a drag-begin has
        /// Delta (0,0), and a click has KeyCode None.
        /// </summary>
        public class InputEventInfo
        {
            public InputEvents EventType;
            public Vector2 Position;
            public Vector2 Delta;
            public KeyCode KeyCode;

            public InputEventInfo()
            {
            }

            public InputEventInfo(InputEvents eventType, Vector2 position, Vector2 delta)
            {
                this.EventType = eventType;
                this.Position = position;
                this.Delta = delta;
            }

            /// <summary>
            /// These pointer factories read UICamera.currentTouch, so they belong inside a UICamera
            /// callback, where that touch is the one being handled.
            /// </summary>
            public static InputEventInfo GetDragBegin()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.DragBegin,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetDragMove(Vector2 delta)
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.DragUpdate,
                    Position = UICamera.currentTouch.pos,
                    Delta = delta
                };
            }

            public static InputEventInfo GetDragEnd()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.DragEnd,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetTouchBegin()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.TouchBegin,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetTouchEnd()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.TouchEnd,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetClick()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.Clicked,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetRightClick()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.RightClicked,
                    Position = UICamera.currentTouch.pos
                };
            }

            public static InputEventInfo GetHold()
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.Hold,
                    Position = UICamera.currentTouch.pos
                };
            }

            /// <summary>
            /// A key event carries no pointer data, so Position and Delta stay at (0,0).
            /// </summary>
            public static InputEventInfo GetKeyDown(KeyCode keyCode)
            {
                return new InputEventInfo()
                {
                    EventType = InputEvents.KeyDown,
                    KeyCode = keyCode
                };
            }

            /// <summary>
            /// Every field is turned into a string first, so the JSON holds only string values,
            /// written on a single line.
            /// </summary>
            public override string ToString ()
            {
                Dictionary<string, object> data = new Dictionary<string,object>();

                data.Add ("EventType", this.EventType.ToString ());
                data.Add ("Position", this.Position.ToString ());
                data.Add ("Delta", this.Delta.ToString ());
                data.Add ("KeyCode", this.KeyCode.ToString ());

                return gs.data.JSON.Stringify (data, Newtonsoft.Json.Formatting.None);
            }
        }
        
        public void OnDragStart()
        {
            this.DispatchEvent(InputEventInfo.GetDragBegin());
        }
        
        public void OnDrag(Vector2 delta)
        {
            // While more than one drag is under way, only movement from the first active touch is
            // forwarded. With two fingers dragging, the second finger's OnDrag returns here, so
            // listeners see a single drag stream.
            if (UICamera.activeTouches.Count > 0
             && UICamera.dragCount > 1
             && UICamera.activeTouches[0] != UICamera.GetTouch(UICamera.currentTouchID, false))
            {
                return;
            }
            
            this.DispatchEvent(InputEventInfo.GetDragMove(delta));
        }
        
        public void OnDragEnd()
        {
            this.DispatchEvent(InputEventInfo.GetDragEnd());
        }
        
        public void OnKey(KeyCode keyCode)
        {
            this.DispatchEvent(InputEventInfo.GetKeyDown(keyCode));
        }

        /// <summary>
        /// Input.GetKey is true on every frame the key is held. IsKeyDown below is true only in the
        /// frame the key goes down.
        /// </summary>
        public static bool IsKeyPressed(KeyCode keyCode)
        {
            return Input.GetKey(keyCode);
        }

        public static bool IsKeyDown(KeyCode keyCode)
        {
            return Input.GetKeyDown(keyCode);
        }
        
        public void OnPress(bool isDown)
        {
            if (!isDown)
            {
                this.DispatchEvent(InputEventInfo.GetTouchEnd());
            }
            else
            {
                this.DispatchEvent(InputEventInfo.GetTouchBegin());
            }
        }
        
        public void OnClick()
        {
            // UICamera reports the right mouse button as touch ID -2, so that click becomes
            // RightClicked. Left clicks and taps become Clicked.
            if (UICamera.currentTouchID == -2)
            {
                this.DispatchEvent(InputEventInfo.GetRightClick());
            }
            else
            {
                this.DispatchEvent(InputEventInfo.GetClick());
            }
        }
        
        public void OnLongPress()
        {
            this.DispatchEvent(InputEventInfo.GetHold());
        }

        public void OnScroll(float delta)
        {
            // Scroll has no pointer position. The single delta is copied into both components, so
            // a scroll of 0.1 arrives as Delta (0.1, 0.1).
            this.DispatchEvent(new InputEventInfo()
            {
                EventType = InputEvents.MouseScroll,
                Position = Vector2.zero,
                Delta = new Vector2(delta, delta)
            });
        }

        /// <summary>
        /// Makes this object the current, pressed and dragged target of the active touch, so that
        /// UICamera routes that touch's later callbacks here. If no touch exists, a new one is
        /// created and installed, so currentTouch is non-null afterwards.
        /// </summary>
        public void Focus()
        {
            UICamera.MouseOrTouch _current = UICamera.currentTouch;

            if (_current == null)
            {
                _current = new UICamera.MouseOrTouch();
            }

            _current.current = this.gameObject;
            _current.pressed = this.gameObject;
            _current.dragged = this.gameObject;

            UICamera.currentTouch = _current;
        }
        
        public void DispatchEvent(InputEventInfo inputEventInfo)
        {
            // Handlers run synchronously within the caller's frame.
            if (InputEvent != null)
            {
                InputEvent(inputEventInfo.EventType, inputEventInfo);
            }
        }

        public Vector2 LastPosition { get { return UICamera.lastEventPosition; } }
        /// <summary>
        /// The long-press threshold is taken from the tooltip delay of the UICamera currently
        /// processing input. It is 0 when none is processing.
        /// </summary>
        public float LongPressDuration { get {

            if(UICamera.current != null)
                return UICamera.current.tooltipDelay;

            return 0f; 
        } }
        public int CurrentTouchId { get { return UICamera.currentTouchID; } }
        public int ActiveTouchCount { get { return UICamera.activeTouches.Count; } }

        /// <summary>
        /// Back-button handlers live in a StackDelegate instead of a plain multicast delegate. The
        /// add and remove accessors forward to its Register and Unregister.
        /// </summary>
        private Events.StackDelegate backButtonEvent = new Events.StackDelegate();
        public event EventHandler BackButtonPressed
        {
            add
            {
                backButtonEvent.Register(value);
            }

            remove
            {
                backButtonEvent.Unregister(value);
            }
        }

        /// <summary>
        /// Escape is polled here, apart from UICamera, so it fires even when no UI has focus. The
        /// handlers receive this component as the sender and EventArgs.Empty as the arguments.
        /// </summary>
        void Update()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                backButtonEvent.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
