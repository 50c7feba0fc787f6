using UnityEngine;

namespace Kitty.GameStates.World.UI.Sales
{
    /// <summary>
    /// A screen-wide panel in front of the UI that swallows touches while a sale popup is shown. Enable and
    /// Disable nest: the panel stays up until every Enable has its Disable.
    /// </summary>
    public static class InputBlockerPanel
    {
        private const int DEPTH = 1000;

        private static GameObject panel;
        private static int count;

        public static void Enable()
        {
            count++;
            if (panel == null)
            {
                panel = new GameObject("InputBlockerPanel");
                panel.transform.SetParent(KittyGameStateController.Instance.UIRootTransform, false);
                panel.AddComponent<UIPanel>().depth = DEPTH;
                BoxCollider blocker = panel.AddComponent<BoxCollider>();
                blocker.size = new Vector3(Screen.width, Screen.height, 1f);
            }
            panel.SetActive(true);
        }

        public static void Disable()
        {
            if (count > 0)
            {
                count--;
            }
            if (count == 0 && panel != null)
            {
                panel.SetActive(false);
            }
        }
    }
}
