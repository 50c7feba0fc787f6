/*
 * Sends competitions.CompleteTask for a task. A points value is added to the request only when the
 * caller gives one.
 */
using System.Collections.Generic;
using gs.data;

namespace Kitty.Social.Competitions.Ops
{
	public class CompleteTaskOp : CompetitionOp
	{
		public CompleteTaskOp(string taskId, int points) : base("competitions.CompleteTask", CreateParams(taskId, points))
		{ }
		
		private static IDictionary<string, object> CreateParams(string taskId, int points)
		{
			var paramsMap = Data.Obj("taskid", taskId);
			//Only send points if non-negative. (Defer to points on server).
			if(points >= 0){
				Data.Set(paramsMap, "points", points);
			}
			return paramsMap;
		}
	}
}
