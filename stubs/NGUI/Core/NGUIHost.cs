// Host API of the NGUI stand-in (no NGUI counterpart): the player program and tests click UI objects as UICamera would.
using UnityEngine;

namespace NGUI.StandIn
{
    public static class NGUIHost
    {
        /// <summary>
        /// Delivers a left-button press and release on the object as UICamera would (OnPress(true), selection, OnPress(false),
        /// OnClick and UICamera's static delegates), with currentTouch at the object's screen point through the camera that
        /// draws its layer. No raycast is made, so the object needs no collider; false (and nothing sent) when it is inactive.
        /// </summary>
        public static bool Click(GameObject go)
        {
            if (!NGUITools.GetActive(go))
            {
                return false;
            }
            Camera cam = NGUITools.FindCameraForLayer(go.layer);
            Vector2 pos = cam != null ? (Vector2)cam.WorldToScreenPoint(Center(go)) : UICamera.lastEventPosition;
            UICamera.DeliverClick(go, pos, cam);
            return true;
        }

        /// <summary>Where the object (its widget's center, else its collider's, else its position) is on screen through the
        /// camera that draws its layer; false when no camera draws it.</summary>
        public static bool TryGetScreenPoint(GameObject go, out Vector2 point)
        {
            point = Vector2.zero;
            Camera cam = go != null ? NGUITools.FindCameraForLayer(go.layer) : null;
            if (cam == null)
            {
                return false;
            }
            point = cam.WorldToScreenPoint(Center(go));
            return true;
        }

        /// <summary>Clears UICamera's static state (pointers, selection, delegates, fall-through) between runs in one process.</summary>
        public static void Reset()
        {
            UICamera.ResetState();
        }

        private static Vector3 Center(GameObject go)
        {
            UIWidget widget = go.GetComponent<UIWidget>();
            if (widget != null)
            {
                return widget.worldCenter;
            }
            Collider collider = go.GetComponent<Collider>();
            return collider != null ? collider.bounds.center : go.transform.position;
        }
    }
}
