/*
 * Sends the competitions.AbortTask call with the task id as its only parameter.
 */
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class AbortTaskOp : CompetitionOp
	{
		public AbortTaskOp(string taskId) : base("competitions.AbortTask",
			Data.Obj("taskid", taskId)) { }
	}
}
