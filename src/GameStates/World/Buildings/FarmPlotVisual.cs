/*
 * Drives the on-screen look of one farm plot: which crop child is shown, which growth-stage child
 * of that crop is active, particle effects and the selection highlight. Crop children are matched
 * by name to good ids, and stage children by name to state strings from FarmPlot.StateToStringMap.
 * ChangeState first plays the outro of the previous state, which for a ready crop waits for its
 * tweens. Only then does it switch crop and stage and play the new state's intro.
 */
using Core;
using Kitty.Audio;
using System;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
	public class FarmPlotVisual : MonoBehaviour
	{
		/************************************************************/
		#region INSPECTOR FIELDS
		/************************************************************/

		[SerializeField]
		private GameObject hightlight;
		
		[SerializeField]
		private ParticleSystem finishedParticles;

        [SerializeField]
        private ParticleSystem rushParticles;
		#endregion


		/************************************************************/
		#region FIELDS
		/************************************************************/
		
		private Transform[] crops;
		
		/// <summary>
		/// The last state requested through ChangeState, used to skip repeats and to choose which
		/// outro to play.
		/// </summary>
		private string previousState;
		private string currentGood;
		private Transform currentCrop;
		#endregion


		/************************************************************/
		#region PUBLIC / PROTECTED METHODS
		/************************************************************/
		
		public void Init(string goodId, string state)
		{
			// Expects a child named "crops" whose children are the crop variants; this array is
			// what SetCrop searches.
			Transform cropSheet = transform.Find("crops");
			this.crops = new Transform[cropSheet.childCount];
			for (int i = 0; i < this.crops.Length; ++i)
			{
				this.crops[i] = cropSheet.GetChild(i);
			}

			if (!String.IsNullOrEmpty(goodId))
			{
				SetCrop(goodId);
			}

			if (!String.IsNullOrEmpty(state))
			{
				SetState(state);
			}
		}

		public void SetCrop(string goodId)
		{
			// Only the child whose name equals the good id is activated; the rest are hidden. If
			// no name matches, currentCrop keeps its previous value.
			if (goodId == currentGood)
				return;

			currentGood = goodId;
			
			foreach (Transform crop in this.crops)
			{
				if (crop.name == goodId)
				{
					currentCrop = crop;
					crop.gameObject.SetActive(true);
				}
				else
				{
					crop.gameObject.SetActive(false);
				}
			}

            SetRushFXActive(false);
		}
		
		private void SetState(string state)
		{
			if (this.currentCrop == null)
				return;

			foreach (Transform stage in this.currentCrop)
			{
				// Only the stage named after the state is active. Its tweeners are disabled and
				// reset so an intro later plays from the start.
				bool active = stage.name == state;
				stage.gameObject.SetActive(active);
				if(active)
				{
					foreach(UITweener t in stage.GetComponents<UITweener>())
					{
						t.enabled = false;
						t.ResetToBeginning();
					}
				}
			}
			
			if (state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.ReadyToHarvest])
			{
				if (this.finishedParticles != null) 
				{
					this.finishedParticles.gameObject.SetActive(true);
				}
			}
			else if (this.finishedParticles != null)
			{
				this.finishedParticles.gameObject.SetActive(false);
			}
		}

        public void ChangeState(string goodId, string newState)
		{
			// A repeated state is ignored. Otherwise tweens on this object are cancelled before
			// the outro starts.
			if (newState == this.previousState)
				return;
			
			LeanTween.cancel(this.gameObject);

			this.PlayStateOutro(this.previousState, () => {
                this.SetCrop(goodId);
				this.SetState(newState);
				this.PlayStateIntro(newState);
			});

			// Recorded at once, even when the crop and stage switch waits for the outro to finish.
			this.previousState = newState;
		}

		private void PlayStateIntro(string state)
		{
			if (this.currentCrop == null)
				return;
			
			// Only the seedling and planting-tutorial stages have an intro, which enables their
			// tweeners.
			if (state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.Seedling] || state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.PlantingTutorial])
			{
				Transform stage = this.currentCrop.Find(state);
				if (stage != null)
				{
					foreach(UITweener t in stage.GetComponents<UITweener>())
					{
						t.enabled = true;
					}
				}
			}
		}

		private void PlayStateOutro(string state, Action onComplete)
		{
			if (this.currentCrop == null)
			{
				onComplete();
				return;
			}

			// A ready crop's outro turns on its HarvestFX child and plays the stage tweens. The
			// callback waits for the longest tween: durations of 0.3 and 0.5 give a 0.5 second
			// delay.
			if (state == FarmPlot.StateToStringMap[FarmPlot.PlotVisualStates.ReadyToHarvest])
			{
				SetHarvestFXActive(true);
				Transform stage = this.currentCrop.Find(state);
				if (stage != null)
				{
					float longestDuration = 0.0f;
					foreach(UITweener t in stage.GetComponents<UITweener>())
					{
						t.enabled = true;
						longestDuration = Mathf.Max(t.duration, longestDuration);
					}
					stage.gameObject.SetActive(true);
					LeanTween.delayedCall(longestDuration, onComplete);
				}
			}
			else
			{
				onComplete();
			}
		}

        public void SetRushFXActive(bool active)
        {
            if (this.rushParticles != null)
            {
                this.rushParticles.gameObject.SetActive(active);
            }
        }

		private void SetHarvestFXActive(bool active)
		{
			if (this.currentCrop == null)
				return;
				
			Transform HarvestFX = this.currentCrop.transform.Find("HarvestFX");
			if (HarvestFX == null) 
				return; 
			
			HarvestFX.gameObject.SetActive(true);
		}

		public void SetRenderSortOffset(int offset)
		{
			foreach(SpriteRenderer renderer in this.GetComponentsInChildren<SpriteRenderer>(true))
			{
				// Adds the offset to every sprite, inactive ones included, so repeated calls
				// accumulate.
				renderer.sortingOrder += offset;
			}
		}

		public void Clicked(bool selected)
		{
			hightlight.SetActive(selected);
		}

		#endregion
	}
}
