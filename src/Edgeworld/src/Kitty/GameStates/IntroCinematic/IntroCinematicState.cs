/*
 * Plays the intro cinematic as a game state: once loaded it subscribes to the container's
 * completion callback, shows the container and keeps the device screen from sleeping. When the
 * cinematic completes it unsubscribes, records a tracking action, restores the system sleep
 * setting and changes to whichever state the state data names.
 */
using System.Collections.Generic;
using Core;
using gs.data;
using Kitty.Managers;
using Kitty.Tracking;
using UnityEngine;
using Screen = UnityEngine.Screen;

namespace Kitty.GameStates.IntroCinematic
{
    public class IntroCinematicState : GameState<global::Kitty.GameStates.IntroCinematic.IntroCinematic>
    {
        public IntroCinematicState() : base()
        {
        }

		protected override void OnLoaded()
		{
			base.OnLoaded();

			Container.CompleteCallback += OnCinematicComplete;
			
			Container.Show();

			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		public override List<string> AssetKeysToLoad
		{
			get
			{
				// Appends the audio assets registered under the "onintro" key to the base state's
				// asset keys.
				var result = base.AssetKeysToLoad;

				result.AddRange(AudioManager.GetAssetsToLoad("onintro"));

				return result;
			}
		}

		private void OnCinematicComplete()
		{
			Container.CompleteCallback -= OnCinematicComplete;

			ActionTracker.Track("introcinematicshown");

			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			ChangeToNextState();
		}

		private void ChangeToNextState()
		{
			var nextState = stateData.Get<IDictionary<string, object>>("nextState");
			var stateParams = new PropertyContainer();
			// Each entry of nextState's "params" dictionary is copied into the new state's
			// parameters, and its "name" picks the state to change to.
			foreach(var kvp in Data.Get<IDictionary<string, object>>(nextState, "params"))
			{
				stateParams.Add(kvp);
			}
			controller.ChangeState(Data.Get<string>(nextState, "name"), stateParams);
		}
    }
}
