/*
 * Plays a serialized cutscene and raises CutsceneCompleteEvent when it finishes; with no cutscene
 * assigned, Play raises the event at once so that callers still continue.
 */
using UnityEngine;
using CinemaDirector;

namespace Kitty.GameStates.World
{
	public class PlaceableCutscenePlayer : MonoBehaviour
	{
		[SerializeField]
		private Cutscene cutscene;
		public System.Action CutsceneCompleteEvent;
		
		public PlaceableCutscenePlayer() { }
		
		public void Play()
		{
			if(cutscene == null)
			{
				if(CutsceneCompleteEvent != null)
					CutsceneCompleteEvent();
				return;
			}
			
			cutscene.CutsceneFinished += completeCallback;
			cutscene.Play();
		}
		
		private void completeCallback(object sender, CutsceneEventArgs e)
		{
			if(CutsceneCompleteEvent != null)
				CutsceneCompleteEvent();
		}
	}
}
