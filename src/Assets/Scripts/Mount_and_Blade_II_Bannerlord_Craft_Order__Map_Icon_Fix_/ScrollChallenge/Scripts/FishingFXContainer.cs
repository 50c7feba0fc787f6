/*
 * Spawns active clones of three particle-system templates at given world positions. Instance is
 * assigned in Start, so it stays null until this component has started.
 */
using Core;
using gs.util;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class FishingFXContainer : MonoBehaviour
	{
		[SerializeField] private ParticleSystem bigSploosh;
		[SerializeField] private ParticleSystem rocksExplode;
		[SerializeField] private ParticleSystem ripple;

		public static FishingFXContainer Instance { get; private set; }

		private void Start()
		{
			Instance = this;	
		}

		public void PlayBigSploosh(Vector3 position, Transform parent)
		{
			// This clone has no parent and is destroyed after its main duration. Unity's
			// overloaded equality makes the check also catch a clone that was destroyed earlier.
			ParticleSystem clone = UnityEngine.Object.Instantiate(bigSploosh);
			clone.gameObject.SetActive(true);
			clone.transform.position = position;

			// In lieu of an animation event
			LeanTween.delayedCall(clone.main.duration, () =>
			{
				if (clone != default(ParticleSystem))
					UnityEngine.Object.Destroy(clone.gameObject);
			});
		}

		public void PlayRocksExplode(Vector3 position, Transform parent)
		{
			ParticleSystem clone = UnityEngine.Object.Instantiate(rocksExplode);
			clone.gameObject.SetActive(true);
			// Local values are kept when parenting, then the world position is set, so the effect
			// appears at position but follows the parent.
			clone.transform.SetParent(parent, false);
			clone.transform.position = position;
		}

		public void PlayRipple(Vector3 position, Transform parent)
		{
			ParticleSystem clone = UnityEngine.Object.Instantiate(ripple);
			clone.gameObject.SetActive(true);
			clone.transform.SetParent(parent, false);
			clone.transform.position = position;
		}
	}
}
