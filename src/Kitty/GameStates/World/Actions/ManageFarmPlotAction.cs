using Kitty.DataModel;
using Kitty.DataModel.Buildings;
using Kitty.GameStates.World.Buildings;

namespace Kitty.GameStates.World.Actions
{
	/// <summary>
	/// A tapped farm plot: it hands over to the action for the plot's state: planting an empty plot, rushing a
	/// growing one, harvesting a ripe one.
	/// </summary>
	public class ManageFarmPlotAction : BaseFarmPlotAction
	{
		public override void OnEnter()
		{
			base.OnEnter();

			if (selectedFarmPlot == null || selectedFarmPlot.Model == null)
			{
				Complete();
				return;
			}

			BaseFarmPlotAction next = CreateActionFor(selectedFarmPlot.Model.PlotState);
			if (next == null)
			{
				Complete();
				return;
			}

			HandleChangeAction(next, stateData);
		}

		/// <summary>
		/// The action that handles a plot in that state, or null.
		/// </summary>
		public static BaseFarmPlotAction CreateActionFor(FarmPlotModel.PlotStates plotState)
		{
			switch (plotState)
			{
				case FarmPlotModel.PlotStates.Available:
					return new PlantHarvestableFarmPlotAction();
				case FarmPlotModel.PlotStates.Growing:
					return new RushHarvestFarmPlotAction();
				case FarmPlotModel.PlotStates.ReadyToHarvest:
					return new HarvestFarmPlotAction();
				default:
					return null;
			}
		}
	}
}
