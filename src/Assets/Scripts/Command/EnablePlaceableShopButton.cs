/*
 * Turns the placeable shop button on WorldUI back on and completes in the same call;
 * DisablePlaceableShopButton is the reverse.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class EnablePlaceableShopButton : BaseCommand
  {

    public EnablePlaceableShopButton() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.PlaceableShopButtonEnabled = true;
      Complete();
    }
  }
}
