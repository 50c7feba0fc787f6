/*
 * Moves a score marker to follow a rider widget across the screen every frame. The marker is kept
 * between the right side of a badge container and a limit near the right side of the scroll panel.
 * When it is held at that right limit, its nose state is switched to point right.
 */
using UnityEngine;

namespace Kitty.Social
{
    public class ClanStandingsScoreAnchor : MonoBehaviour
    {
        private const string STATE_NOSELEFT = "NoseLeft";
        private const string STATE_NOSERIGHT = "NoseRight";
        [SerializeField]
        private UIWidget uiWidget;

        [SerializeField]
        private UIWidget riderContainer;
        [SerializeField]
        private float riderOffset;

        [SerializeField]
        private UIWidget badgeContainer;

        [SerializeField]
        private UIPanel scrollViewPanel;

        [SerializeField]
        private float rightEdgeOffset;

        [SerializeField]
        private Kitty.UI.State.UIStateController stateController;

        /// <summary>
        /// LateUpdate runs after Update, so the rider has already moved this frame. The state goes
        /// back to NoseLeft every frame, so NoseRight lasts only while the right clamp keeps
        /// applying.
        /// </summary>
        void LateUpdate()
        {
            if (stateController.CurrentStateName != STATE_NOSELEFT)
                stateController.ChangeState(STATE_NOSELEFT);

            var riderPos = riderContainer.transform.position;
            SetX(riderPos.x + riderOffset);

            // NGUI GetSides returns left, top, right and bottom, so index 2 is the right side,
            // given in the local space of the marker's parent.
            var localLeftEdge = badgeContainer.GetSides(transform.parent)[2];
            var localRightEdge = scrollViewPanel.GetSides(transform.parent)[2];
            // Example: a panel right side at 400, a widget width of 80 and an offset of 10 give
            // 310, so a marker at 350 is pulled back to 310.
            var localRightOcclusion = localRightEdge.x - uiWidget.width - rightEdgeOffset;

            if(transform.localPosition.x < localLeftEdge.x)
                transform.localPosition = new Vector3(localLeftEdge.x, transform.localPosition.y, transform.localPosition.z);
            else if (transform.localPosition.x > localRightOcclusion)
            {
                if (stateController.CurrentStateName != STATE_NOSERIGHT)
                    stateController.ChangeState(STATE_NOSERIGHT);
                transform.localPosition = new Vector3(localRightOcclusion, transform.localPosition.y, transform.localPosition.z);
            }
           
        }

        private void SetX(float x)
        {
            var pos = transform.position;
            pos.x = x;
            transform.position = pos;
        }
    }

}
