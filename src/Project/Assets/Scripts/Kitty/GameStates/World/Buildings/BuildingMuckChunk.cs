using UnityEngine;
using Core;
using Kitty.Managers;

namespace Kitty.GameStates.World.Buildings
{
	/// <summary>
	/// One removable piece of muck on a building. Its colliders are what the cleaning drag raycasts
	/// against.
	/// </summary>
	public class BuildingMuckChunk : MonoBehaviour
	{
		private const string CLEAR_EFFCT_PARTICLE_SYSTEM_PATH = "ParticleSystems/FX_clearable_muck_leaf_burst";
		private const string ATTACH_POINT = "attachpoint";

		/// <summary>
		/// The alpha out duration.
		/// </summary>
		private const float ALPHA_OUT_DURATION = 0.2f;

		#region Variables
		/// <summary>
		/// Whether this muck chunk has been cleared.
		/// </summary>
		private bool cleared;
		/// <summary>
		/// The parent building for this muck chunk.
		/// </summary>
		private BaseBuilding parentBuilding;
		private Collider[] colliders;
		private ParticleSystem clearEffectParticleSystem;
		private Transform attachPoint;
		#endregion

		#region Properties

		/// <summary>
		/// Gets the parent building.
		/// </summary>
		/// <value>The parent building.</value>
		public BaseBuilding ParentBuilding
		{
			get { return parentBuilding; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Kitty.GameStates.World.Buildings.BuildingMuckChunk"/> is cleared.
		/// </summary>
		/// <value><c>true</c> if cleared; otherwise, <c>false</c>.</value>
		public bool Cleared
		{
			set { cleared = value; }
			get { return cleared; }
		}

		public Transform AttachPoint 
		{
			get { return attachPoint; }
		}

		#endregion

		#region Public functions
		/// <summary>
		/// Init the muck chunk with the parent building.
		/// </summary>
		/// <param name="parentBuilding">Parent building.</param>
		public void Init(BaseBuilding parentBuilding)
		{
			this.parentBuilding = parentBuilding;
			colliders = GetComponentsInChildren<Collider>();
			EnableColliders(true);

			// Falls back to the chunk's own transform when no child name contains "attachpoint".
			attachPoint = TransformUtils.FindTransformContainingName(transform, ATTACH_POINT, true);
			if ( attachPoint == null ) {
				attachPoint = transform;
			}
		}

		/// <summary>
		/// Fades out and disables colliders. The clear sound and particle burst play only when
		/// playClearEffect is true.
		/// </summary>
		public void Hide(bool playClearEffect)
		{
			LeanTween.alpha(gameObject, 0, ALPHA_OUT_DURATION);
			EnableColliders(false);
			if ( playClearEffect ) {
				AudioManager.PlayAudio("sfx_clean_building", 0f, false, true);

				GameObject cleanParticleObj = ObjectManager.Instantiate(CLEAR_EFFCT_PARTICLE_SYSTEM_PATH);
				if ( cleanParticleObj == null ) {
					return; //instantiate failed
				}

				ParticleSystem system = cleanParticleObj.GetComponent<ParticleSystem>();
				if ( system == null ) {
					return;
				}

				// Parenting with worldPositionStays false places the effect on the attach point.
				// Unparenting with true keeps it there, so the burst is left in the world rather
				// than following the fading chunk.
				system.transform.SetParent(attachPoint, false);
				system.transform.SetParent(null, true);
				system.Play();
			}
		}

		/// <summary>
		/// Init must run first, since colliders is only filled there.
		/// </summary>
		private void EnableColliders(bool enable)
		{
			for(int i = 0; i < colliders.Length; ++i)
			{
				colliders[i].enabled = enable;
			}
		}
		#endregion
	}
}
