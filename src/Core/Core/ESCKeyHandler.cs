/*
 * Broadcasts Escape key presses to registered callbacks without needing a component in the scene.
 * The first AddListener call hooks a static Update into MonoBehaviourProxy's per-frame event. From
 * then on, that Update fires TappedEvent on each frame where Escape goes down.
 */
using UnityEngine;
using UnityEngine.Events;
using gs.log;
using System;
namespace Core
{
	public class ESCKeyHandler
	{

		private const string LOG_CATEGORY = "ESC Key Handler";
		private static event UnityAction TappedEvent;
		private static bool initialized = false;
		private static Action listener;

		public static void AddListener( UnityAction call)
		{			
			if (!initialized) {
				var instance = MonoBehaviourProxy.Instance;
				if (listener == null)
					listener = Update;
				instance.UpdateEvent += listener;
				initialized = true;
			}

			// Removing before adding keeps a callback registered only once, even when it is added
			// repeatedly.
			TappedEvent -= call;
			TappedEvent += call;
		}

		public static void RemoveListener( UnityAction call)
		{
			TappedEvent -= call;
		}	


		private static void Update(){
			if(Input.GetKeyDown(KeyCode.Escape)){				
				if (TappedEvent != null){
					TappedEvent();
				}
			}
		}
	}
}
