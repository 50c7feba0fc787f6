/*
 * Runs the lifecycle of a pooled toast widget. Init stores the data and hides the object. Show
 * plays the menu transition in, or activates directly, then the toaster idles for secondsInIdle
 * through a delayed call. When idle time ends it transitions out and invokes OnToasterComplete.
 * Hide ends the toast at once, Cancel skips the out transition, and a press during idle cuts it
 * short. Dispose empties the data and drops the completion callback before reuse.
 */
using System;
using Core.Pool;
using Core;
using UnityEngine;

namespace Kitty.UI.Toaster
{
    [RequireComponent(typeof(UIWidget))]
    public abstract class BaseToaster : MonoBehaviour, IPoolable, IDisposable
    {
        [Header("Base Toaster")]
        [SerializeField]
        private bool           useTransitions = true;
        [SerializeField]
        private float          secondsInIdle  = 3;
        [SerializeField]
        private MenuTransition menuTransition;
        [SerializeField]
        private UIWidget       containerWidget;

        /// <summary>
        /// Set in Init, so CalculateWorldBounds needs Init to have run first.
        /// </summary>
        private Transform      cachedTransform;
        private PropertyContainer       data;
        /// <summary>
        /// True only between OnToasterShown and the end of idle, so presses during transitions are
        /// ignored.
        /// </summary>
        private bool           inIdleState;
        
        protected bool initializedWorldBounds;
        protected Bounds worldBounds;

        public Action<BaseToaster>     OnToasterComplete;
        public Transform               CachedTransform { get { return cachedTransform; } }
        public PropertyContainer                Data            { get { return data; } }
        public Bounds                  WorldBounds     { get { return worldBounds; } }
        public abstract string         ToasterType     { get; }
        
        protected BaseToaster()
        {
        }

        
        public void Awake()
        {
            // Adds a MenuTransition only when transitions are on and none is assigned, since Show
            // and OnToasterIdleComplete call it.
            if(menuTransition == null && useTransitions)
            {
                menuTransition = gameObject.AddMissingComponent<MenuTransition>();
            }

            if(containerWidget.root != null)
            {
                containerWidget.SetAnchor(containerWidget.root.gameObject);
            }
        }


        public virtual void Init(PropertyContainer data)
        {
            this.data = data;
            cachedTransform = transform;
            gameObject.SetActive(false);
        }


        /// <summary>
        /// Clears the PropertyContainer passed to Init, so the caller's container is emptied.
        /// </summary>
        public virtual void Dispose()
        {
            if(data != null)
            {
                data.Clear();
                data = null;
            }

            cachedTransform        = null;
            OnToasterComplete      = null;
        }
        
        
        public virtual void Show()
        {
            // Starts from an inactive object so the in-transition, or the direct activation,
            // always begins from a hidden state.
            gameObject.SetActive(false);

            if(useTransitions)
            {
                menuTransition.TransitionIn(OnToasterShown);
            }
            else
            {
                gameObject.SetActive(true);
                OnToasterShown();
            }
        }


        public virtual void Hide()
        {
            // Runs the hide sequence first, then cancels the pending idle call so it does not run
            // the sequence a second time.
            OnToasterIdleComplete();
            DelayedCallController.CancelCall(OnToasterIdleComplete);
        }


        /// <summary>
        /// Hides without the out transition and cancels the idle timer, but still reports
        /// completion.
        /// </summary>
        public virtual void Cancel()
        {
            DelayedCallController.CancelCall(OnToasterIdleComplete);
            gameObject.SetActive(false);
            OnToasterHidden();
        }


        public virtual void CalculateWorldBounds()
        {
            // Bounds are computed once and then cached; later moves or resizes are not picked up
            // unless initializedWorldBounds is reset.
            if(!initializedWorldBounds)
            {
                worldBounds               = NGUIMath.CalculateAbsoluteWidgetBounds(cachedTransform);
                initializedWorldBounds    = true;
            }
        }


        protected virtual void OnToasterShown()
        {
            inIdleState = true;
            DelayedCallController.DelayCall(secondsInIdle, OnToasterIdleComplete, false);
        }
        
        
        protected virtual void OnToasterIdleComplete()
        {
            inIdleState = false;
            
            if(useTransitions)
            {
                menuTransition.TransitionOut(OnToasterHidden);
            }
            else
            {
                gameObject.SetActive(false);
                OnToasterHidden();
            }
        }
        
        
        protected virtual void OnToasterHidden()
        {
            if(OnToasterComplete != null)
            {
                OnToasterComplete(this);
            }
        }
        
        
        /// <summary>
        /// Reacts to both press and release. The first call clears inIdleState, so the release that
        /// follows does nothing.
        /// </summary>
        protected virtual void OnPress(bool isPressed)
        {
            if(inIdleState)
            {
                DelayedCallController.CancelCall(OnToasterIdleComplete);
                OnToasterIdleComplete();
            }
        }

        public void OnGet() { }
        
        public void OnFree() { }
    }
}
