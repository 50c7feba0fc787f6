/*
 * Relays OnInteraction to the callback set by Init, passing itself so the handler can read
 * InteractionType and StringArg. Before Init or after Dispose it does nothing.
 */
using System;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class SGInteractor : MonoBehaviour
	{
		[SerializeField] private SGInteractionType interactionType;
		[SerializeField] private string stringArg;

		private Action<SGInteractor> onInteraction;

		public SGInteractionType InteractionType
		{
			get { return interactionType;  }
		}

		public string StringArg
		{
			get { return stringArg; }
			set { stringArg = value;  }
		}

		public void Init(Action<SGInteractor> onInteraction)
		{
			this.onInteraction = onInteraction;
		}

		public void Dispose()
		{
			onInteraction = null;
		}

		public void OnInteraction()
		{
			if (onInteraction != null)
			{
				onInteraction(this);
			}
		}
	}
}
