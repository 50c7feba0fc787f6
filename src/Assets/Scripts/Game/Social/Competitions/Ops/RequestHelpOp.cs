/*
 * Sends competitions.RequestTaskHelp with the task id and the bucket index.
 */
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class RequestHelpOp : CompetitionOp
	{
		public RequestHelpOp(string taskId, int bucketIndex) : base("competitions.RequestTaskHelp",
			Data.Obj(
				"taskid", taskId,
				"bucketindex", bucketIndex))
		{ }
	}
}
