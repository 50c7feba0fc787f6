using Kitty.Managers;
using UnityEngine;

namespace Kitty.Social
{
    /// <summary>
    /// Base of the views inside the social and competition menus: RegisterPanels puts the view's UIPanels into the
    /// PanelManager's order (above the menu, without a veil) while it is shown; UnregisterPanels takes them out.
    /// </summary>
    public class BaseSocialVH : MonoBehaviour
    {
        public void RegisterPanels()
        {
            PanelManager.AddPanels(transform, false, false);
        }

        public void UnregisterPanels()
        {
            PanelManager.RemovePanels(transform);
        }
    }
}
