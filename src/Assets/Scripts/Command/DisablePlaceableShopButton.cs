/*
 * Turns off the placeable shop button on WorldUI and completes in the same call;
 * EnablePlaceableShopButton reverses it.
 */
using Kitty.GameStates.World;

namespace Kitty.Command
{
  public class DisablePlaceableShopButton : BaseCommand
  {
    public DisablePlaceableShopButton() : base()
    {

    }

    public override void Start()
    {
      WorldUI.Instance.PlaceableShopButtonEnabled = false;
      Complete();
    }
  }
}
