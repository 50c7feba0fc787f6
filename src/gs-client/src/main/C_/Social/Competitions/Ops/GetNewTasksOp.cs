/*
 * Requests fresh task definitions for a player level and a set of difficulties. It parses the
 * reply's "tasks" array into TaskDef objects before handing success to CompetitionOp.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using System;

namespace Kitty.Social.Competitions.Ops
{
    public class GetNewTasksOp : CompetitionOp
    {        
        // response opPath to TaskDef array
        private const string RESPONSE_TASKS_PATH = "tasks";
        
        // results
        public TaskDef[] Results { get; private set; }
        
        /// <summary>
        /// Difficulties are sent as their enum names, e.g. a set holding two values becomes a
        /// two-element string array.
        /// </summary>
        public GetNewTasksOp(int level, System.Collections.Generic.IEnumerable<TaskDifficulty> difficulties) : 
            base("competitions.GetNewTasks", 
                 (Dictionary<string, object>)Data.Obj("level", level, "difficulties", difficulties.Select(x=>x.ToString()).ToArray())) 
        {}
        
	    protected override void OnSuccessfulResponse(IDictionary<string, object> response)
	    {
	        try
	        {
	            // If parsing throws, the op reports failure and returns, so CompetitionOp's clan
	            // caching and update never run for that reply.
	            Results = Core.GSUtils.GetArray(response, RESPONSE_TASKS_PATH, x=>new TaskDef(x));	            
	        }
	        catch(System.Exception e)
	        {
                OnFailedResponse(new APIError(e.Message));
                return;
	        }
            
            base.OnSuccessfulResponse(response);
	    }
    }
}
