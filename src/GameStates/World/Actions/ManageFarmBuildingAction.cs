using Kitty.Audio;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using UnityEngine;
using Core;

namespace Kitty.GameStates.World.Actions
{
	public class ManageFarmBuildingAction : ManageBuildingAction
	{
		protected override bool ShouldJiggle { get { return true; } }

		public ManageFarmBuildingAction()
		{
		}
		
		public override void OnEnter()
		{
			base.OnEnter();

            //This is the case when this action is created via a script and data is passed inside.
            if (stateData.ContainsKey("farmPlot"))
            {
                // A null plot passed in by a script ends the action instead of opening plot
                // management.
                FarmPlot farmPlot = stateData.Get<Kitty.GameStates.World.Buildings.FarmPlot>("farmPlot");
                if (farmPlot == null)
                {
                    Complete();
                    return;
                }
                // The visual is looked up as the plot's child named "visual".
                stateData.Add("farmPlotVisual", farmPlot.transform.FindChildComponent<Kitty.GameStates.World.Buildings.FarmPlotVisual>("visual"));
                HandleChangeAction(new ManageFarmPlotAction(), stateData);
            }
            else 
            {
                Vector2 position = stateData.Get<Vector2>("mouseClickPosition");
                FarmPlotVisual farmPlotVisual;

                FarmPlot farmPlot = GetRaycastedFarmPlot(position, out farmPlotVisual);
                if (farmPlot == null)
                {
                    // When the ray misses every plot, fall back to the building's first plot, if
                    // it has any.
                    FarmBuilding farmBuilding = building as FarmBuilding;
                    if (farmBuilding.FarmPlots != null && farmBuilding.FarmPlots.Length > 0)
                    {
                        farmPlot = (building as FarmBuilding).FarmPlots[0];
                        //Since the plot is a different visual element from the plot, you can click on things like
                        //the flag pole or crop and the plot isn't selected. So just set this directly to the first among these
                        farmPlotVisual = farmPlot.transform.FindChildComponent<FarmPlotVisual>("visual");
                    }
                }

                //If we clicked a plot, manage that plot, if not manage the farm (by not managing the plot).
                if (farmPlot != null)
                {
                    stateData.Add("farmPlot", farmPlot);
                    stateData.Add("farmPlotVisual", farmPlotVisual);

                    HandleChangeAction(new ManageFarmPlotAction(), stateData);
                }
                else
                {
                    // Ends the action when no plot could be found by either route.
                    Complete();
                }
            }
		}
		
		public override void OnExit()
		{
			base.OnExit();
		}

        public static FarmPlot GetRaycastedFarmPlot(Vector2 position)
        {
            FarmPlotVisual farmPlotVisual;
            return ManageFarmBuildingAction.GetRaycastedFarmPlot(position, out farmPlotVisual);
        }

        public static FarmPlot GetRaycastedFarmPlot(Vector2 position, out FarmPlotVisual farmPlotVisual)
        {
            farmPlotVisual = null;
            FarmPlot farmPlot = null;
            int FarmPlotLayerMask = UnityEngine.LayerMask.NameToLayer("FarmPlot");
            // Converts the layer index into its mask bit; for example, layer 8 gives 256.
            int layerMask = 1 << FarmPlotLayerMask;
            UnityEngine.Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(position);
            RaycastHit hit;

            // A distance of int.MaxValue puts no practical limit on the ray.
            if (Physics.Raycast(ray, out hit, int.MaxValue, layerMask))
            {
                Transform obj = hit.transform;
                if (obj != null)
                {
                    // The search starts at the hit's parent, not the hit itself, and walks upward
                    // to the first ancestor holding a FarmPlot.
                    for (Transform objectPlot = obj.parent; objectPlot != null; objectPlot = objectPlot.parent)
                    {
                        farmPlot = objectPlot.GetComponent<FarmPlot>();
                        if (farmPlot != null)
                        {
                            // The visual comes from the hit's direct parent, not from the ancestor
                            // that held the FarmPlot.
                            farmPlotVisual = obj.parent.GetComponent<FarmPlotVisual>();
                            return farmPlot;
                        }
                    }
                }
            }

            return null;
        }


        
    }
}
