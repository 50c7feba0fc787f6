/*
 * Maps availability and affordability onto one of three named states of a UI state controller, and
 * changes state only when the target differs from the current one.
 */
using Kitty.UI.State;
using UnityEngine;

public class RegionSignSprite : MonoBehaviour
{
    public static readonly string AFFORDABLE_STATE = "Affordable";
    public static readonly string UNAFFORDABLE_STATE = "Unaffordable";
    public static readonly string UNAVAILABLE_STATE = "Unavailable";
    
    [SerializeField] private UIStateController stateController;

    public void SetSignState(bool isAvailable, bool canAfford)
    {
        // Unavailability takes precedence. When the sign is not available it shows Unavailable
        // whatever canAfford is. When it is available but cannot be afforded it shows
        // Unaffordable.
        var targetStateName = !isAvailable ? UNAVAILABLE_STATE : 
                              !canAfford ? UNAFFORDABLE_STATE : 
                              AFFORDABLE_STATE;

        if (stateController.CurrentStateName != targetStateName)
        {
            stateController.ChangeState(targetStateName);
        }
    }
}
