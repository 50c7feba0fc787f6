/*
 * Makes the parent animator fidget at random intervals. Each OnEnable starts a loop that waits a
 * random time between the min and max periods and then sets the parent animator's Fidget trigger.
 * It then starts a fresh coroutine for the next wait, so fidgets keep repeating.
 */
using UnityEngine;
using System.Collections;

namespace Kitty
{
	namespace AnimationNS
	{
		public class Fidgeter : MonoBehaviour
		{
			private const string FIDGET_TRIGGER_NAME = "Fidget";

			[SerializeField] private float minPeriodSeconds = 5f;
			[SerializeField] private float maxPeriodSeconds = 20f;

			void OnEnable()
			{
				WaitAndFidget();
			}

			void WaitAndFidget()
			{
				StartCoroutine(CoWaitAndFidget(Random.Range(minPeriodSeconds, maxPeriodSeconds)));
			}

			IEnumerator CoWaitAndFidget(float delay)
			{
				yield return new WaitForSeconds(delay);

				GetComponentInParent<Animator>().SetTrigger(FIDGET_TRIGGER_NAME);
				
				WaitAndFidget();
			}
		}
	}
}
