namespace Kitty.GameStates.World.Buildings
{
    using System.Linq;
    using DataModel.Buildings;
    using UnityEngine;

    /// <summary>
    /// Temporary script that listens to state changes of farm plots and decides what animation to play
    /// </summary>
	public class TemporaryFarmCatVisual : MonoBehaviour
	{
		[SerializeField] private GameObject farmPlotsRoot;
		[SerializeField] private Animator animator;
        [SerializeField] private string idleAnimStateName;
        [SerializeField] private string workingAnimStateName;

		private FarmPlot[] farmPlots;

        /// <summary>
        /// Starts false, so until a plot grows no animation is played and the Animator stays in its
        /// default state.
        /// </summary>
        private bool working;
	    private bool Working
	    {
            get => working;
	        set
	        {
	            // Playing only on a change stops Update from restarting the animation at time 0
	            // every frame.
	            if (working != value)
	            {
	                animator.Play(value ? workingAnimStateName : idleAnimStateName, 0, 0f);
	                working = value;
	            }
            }
	    }

		private void Start()
		{
			// Plots are gathered once, active ones only. Plots added or activated later are never
			// checked.
			farmPlots = farmPlotsRoot.GetComponentsInChildren<FarmPlot>();
		}

        /// <summary>
        /// Polls every frame. With no plots Any returns false, so the cat stays idle.
        /// </summary>
        private void Update()
        {
            // If any farm plot is growing, set this bool to true
            Working = farmPlots.Any(plot => plot.Model.PlotState == FarmPlotModel.PlotStates.Growing);
        }
	}
}
