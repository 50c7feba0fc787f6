/*
 * Shows the quest details panel for a quest id read from state data, and ends itself when the
 * player completes the quest, touches anything in the world, or the placeable shop opens. OnEnter
 * sets the input flags, looks up the quest definition and its header in the quest log, and
 * subscribes to the shop event. OnExit passes the quest id and whether the quest was completed to
 * ClosingEvent listeners, clears them, hides the panel and unsubscribes.
 */
using Core;
using Kitty.DataModel;
using Kitty.Managers;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Kitty.GameStates.World.Actions {

    /// <summary>
    /// Action to represent the user viewing quest details and used for navigation.
    /// </summary>
    public class QuestDetailsAction : BaseAction {

        /// <summary>
        /// Key under which callers must store the quest id in the state data before this action is
        /// entered.
        /// </summary>
        public const string QUEST_ID_KEY = "questid";

        private string questId;

        public event Action<string, bool> ClosingEvent;

        private bool questCompleted;

        public QuestDetailsAction() {
        }

        public string QuestId {
            get {
                return questId;
            }
        }

        public override void OnEnter() {
            // Placeable and building selection are turned off here, while world dragging and quest
            // production swapping stay handled.
            handlesPlaceableSelection = false;
            handlesBuildingSelection = false;
            handlesWorldDrag = true;
            handlesQuestProductionSwap = true;

            base.OnEnter();

            questId = stateData.Get<string>(QUEST_ID_KEY);
            var questDef = KittyQuestManager.GetQuestDef<SubQuestDef>(questId);
            var subQuestViewHeader = WorldUI.Instance.QuestLogView.GetSubQuestView(questId);

            // The panel and pointer nose are shown only when both the definition and its header
            // view exist; the shop subscription below happens either way.
            if (subQuestViewHeader != null && questDef != null) {
                Action<string> onCompleteQuestClicked = OnDetailsViewCompleteQuestClicked;
                WorldUI.Instance.QuestLogView.QuestDetailsView.Show(questDef, onCompleteQuestClicked);

                MonoBehaviourProxy.Instance.StartCoroutine(WorldUI.Instance.QuestLogView.SetNosePosition(subQuestViewHeader.transform.position));
            }

            GlobalEventDispatcher.Subscribe("PLACEABLE_SHOP_OPENED", this);
        }

        public override void OnExit() {

            // Listeners receive the quest id and whether the complete button was pressed; clearing
            // the event afterwards keeps them from firing on a later exit.
            if (ClosingEvent != null) {
                ClosingEvent.Invoke(questId, questCompleted);
            }

            ClosingEvent = null;
            WorldUI.Instance.QuestLogView.QuestDetailsView.Hide();
            GlobalEventDispatcher.Unsubscribe("PLACEABLE_SHOP_OPENED", this);

            base.OnExit();
        }

        /// <summary>
        /// Called when the user clicks the complete button, which is only available if the quest is completed.
        /// </summary>
        /// <param name="questId">What quest view is being clicked</param>
        private void OnDetailsViewCompleteQuestClicked(string questId) {
            questCompleted = true;
            Complete();
        }

        public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo) {

            if (!handlesInput) {
                return;
            }

            switch (inputEvent) {
                case InputEvents.TOUCH:
                    // A touch whose ray hits any collider closes the details, and touches that hit
                    // nothing fall through to the base handling.
                    if (TryHandleTouch(inputEventInfo)) {
                        Complete();
                        return;
                    } break;
            }
            base.OnInputEvent(inputEvent, inputEventInfo);
        }

        public override bool TryHandleTouch(InputManager.InputEventInfo inputEventInfo) {
            // Casts from the touch point through the active world camera with effectively
            // unlimited range; any hit counts, whatever object was struck.
            Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, int.MaxValue)) {
                Transform hitTransform = hit.transform;
                if (hitTransform != null) {
                    return true;
                }
            }
            return false;
        }

        public override void HandleEvent(string eventType, object eventData) {

            switch (eventType) {
                case "PLACEABLE_SHOP_OPENED":
                    {
                        Complete();
                    }
                    break;
            }
        }

        public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo) {
            // Always claims the drag, which fits handlesWorldDrag being switched on in OnEnter.
            return true;
        }
    }
}
// end namespace
