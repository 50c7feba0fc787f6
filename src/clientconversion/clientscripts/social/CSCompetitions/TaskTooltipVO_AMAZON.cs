/*
 * Holds, read-only once built, the task definition id, the tooltip receiver that was pressed and
 * the side to show the tooltip on. TaskRenderer sends it with the "CLAN_COMP_SHOW_ITEM_TOOL_TIP"
 * event.
 */
namespace Kitty.Social.Competitions {
    using Kitty.Managers;
    using Kitty.UI.Tooltips;

    public class TaskTooltipVO {
        public TaskTooltipVO(string taskDefId, TooltipReceiver tooltipReceiver, TooltipManager.TooltipShowSide showSide) {
            this.TaskDefId = taskDefId;
            this.TooltipReceiver = tooltipReceiver;
            this.ShowSide = showSide;
        }

        public string TaskDefId { get; private set; }

        public TooltipReceiver TooltipReceiver { get; private set; }

        public TooltipManager.TooltipShowSide ShowSide { get; private set; }
    }
}
