using System;
using System.Collections;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World.Regions
{
	/// <summary>
	/// The owl carrying the region sign from the region just unlocked to the next unlockable one. Starting the flight
	/// applies the unlock's deferred context (the unlocked region's terrain and placeables appear as the owl takes off);
	/// the owl and the sign then fly along an arc and land, and Completed is raised. Affordable set during the flight
	/// reaches the sign when it lands.
	/// </summary>
	public class OwlFlight : IDisposable
	{
		private readonly OwlFlightParameters parameters;
		private readonly RegionSign sign;
		private readonly Character character;
		private readonly Vector3 destination;
		private readonly IContext context;

		private Coroutine flight;
		private bool? pendingAffordable;
		private bool finished;

		public event EventHandler Completed;

		public OwlFlight(OwlFlightParameters parameters, RegionSign sign, Character character, Vector3 destination, IContext context)
		{
			this.parameters = parameters ?? new OwlFlightParameters();
			this.sign = sign;
			this.character = character;
			this.destination = destination;
			this.context = context;
		}

		/// <summary>
		/// Whether the player can afford the next region; shown on the sign once it has landed.
		/// </summary>
		public bool Affordable
		{
			set
			{
				if (finished && sign != null)
				{
					sign.Affordable = value;
				}
				else
				{
					pendingAffordable = value;
				}
			}
		}

		public void Start()
		{
			if (context != null)
			{
				context.Apply();
			}

			if (character != null)
			{
				character.SetAnimatorCharacterAction(parameters.FlyAction);
			}

			flight = MonoBehaviourProxy.Instance.StartCoroutine(Fly());
		}

		public void Dispose()
		{
			if (flight != null)
			{
				MonoBehaviourProxy.Instance.StopCoroutine(flight);
				flight = null;
			}

			Completed = null;
		}

		private IEnumerator Fly()
		{
			Vector3 start = sign != null ? sign.transform.position : destination;
			float duration = Mathf.Max(0f, parameters.Duration);
			float elapsed = 0f;

			while (elapsed < duration)
			{
				elapsed += Time.deltaTime;
				float t = Mathf.Clamp01(elapsed / duration);
				Vector3 position = Vector3.Lerp(start, destination, t);
				position.y += Mathf.Sin(t * Mathf.PI) * parameters.ArcHeight;
				Place(position);
				yield return null;
			}

			Place(destination);
			Land();
		}

		private void Place(Vector3 position)
		{
			if (sign != null)
			{
				sign.transform.position = position;
			}

			if (character != null)
			{
				character.transform.position = position;
			}
		}

		private void Land()
		{
			flight = null;
			finished = true;

			if (character != null)
			{
				character.SetAnimatorCharacterAction(parameters.LandAction);
			}

			if (pendingAffordable.HasValue && sign != null)
			{
				sign.Affordable = pendingAffordable.Value;
			}

			if (Completed != null)
			{
				Completed(this, EventArgs.Empty);
			}
		}
	}
}
