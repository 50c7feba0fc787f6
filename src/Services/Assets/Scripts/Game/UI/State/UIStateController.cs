using UnityEngine;
using System;

namespace Kitty.UI.State
{
    /// <summary>
    /// State controller for Kitty
    /// 
    /// This is designed to allow different objects to implement the same states,
    /// but they can be wrapped in a different form.
    /// </summary>
    public class UIStateController : MonoBehaviour
    {
        //Editor
        [SerializeField] private string[] states = new string[] { };
        [SerializeField] private UIStateElement[] elements = new UIStateElement[] { };
        
        //privates
        private int currentState = -1;

        /// <summary>
        /// Gets the current state index
        /// </summary>
        public int CurrentState { get { return currentState; } }

        /// <summary>
        /// resets the state controller to have no current state
        /// </summary>
        public void Reset()
        {
            currentState = -1;
        }

        /// <summary>
        /// Gets the current state name
        /// </summary>
        public string CurrentStateName
        {
            get
            {
                return CurrentState != -1 ? states[CurrentState] : null;
            }
        }

        /// <summary>
        /// Gets the names of all the states on this controller.
        /// </summary>
        public string[] States
        {
            get { return states; }
        }

        /// <summary>
        /// gets the elements on this controller.
        /// </summary>
        public UIStateElement[] Elements
        {
            get
            {
                return elements;
            }
        }

        /// <summary>
        /// Changes the state of the element and updates it's active nodes.
        /// </summary>
        /// <param name="stateId">state name</param>
        public void ChangeState(string stateId)
        {
            if (transform == null)
            {
                return;
            }
            var index = Core.ObjectUtils.IndexOf(states, stateId);
            // An unknown name logs an error and leaves both the current index and the elements
            // unchanged.
            if (index == -1)
            {
                Debug.LogError("No State Named: " + stateId);
                return;
            }
            currentState = index;
            // Elements receive the index, not the name, so each element's states must follow the
            // order of the states array. A null element is skipped with a warning so the rest
            // still update.
            foreach (var e in elements)
            {
                if (e == null)
                {
                    Debug.LogWarning(transform.name + " has a null state element");
                }
                else
                {
                    e.ShowState(CurrentState);
                }
            }
        }

        /// <summary>
        /// determines if this state controller has a state
        /// </summary>
        public bool HasState(string state)
        {
            return Core.ObjectUtils.IndexOf(this.states, state) != -1;
        }
    }
}
