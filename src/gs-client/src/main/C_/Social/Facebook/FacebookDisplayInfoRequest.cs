/*
 * Fetches names and picture URIs for a set of Facebook ids in batches of at most 50, run as one
 * AsyncTaskGroup. Results is seeded at construction with an empty DisplayInfo per id, and each
 * batch fills it in. Ids whose data cannot be read are removed from Results. idMap links the ids
 * sent to Facebook back to the keys the caller supplied.
 */
using Kitty.Social.Contacts;
using Core.AsyncTasks;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;
using gs;
using gs.data;
using gs.log;

namespace Kitty.Social.Facebook
{
    public class FacebookDisplayInfoRequest : AsyncTask
    {
        const int MAX_PER_BATCH = 50;

        static gs.log.Logger logger = LoggerFactory.GetLogger<FacebookDisplayInfoRequest>();

        public FacebookDisplayInfoRequest(IEnumerable<string> fbids) : base(null)
        {
            // ToDictionary throws if the same id appears twice.
            Results = fbids.ToDictionary(fbid => fbid, _ => new DisplayInfo());
        }

        public APIError ErrorResult { get; private set; }
        public Dictionary<string, DisplayInfo> Results { get; private set; }

        public override void StartTask()
        {
            // Ids beginning with "fb" lose that prefix, e.g. "fb123" becomes "123". Passing both
            // "fb123" and "123" makes both map to "123", and ToDictionary throws.
            var idMap = Results.Keys.ToDictionary(fbid => SanitizeId(fbid), fbid => fbid);

            var groupTask = new AsyncTaskGroup();
            var ids = idMap.Keys.ToList();

            var totalLen = ids.Count;
            // For 120 ids, 120/50 = 2.4 rounds up to 3 batches covering 0–49, 50–99 and 100–119,
            // where the last length is min(20, 50) = 20. Zero ids give zero batches.
            var batches = Mathf.CeilToInt(totalLen / (float) MAX_PER_BATCH);
            for (var i = 0; i < batches; i++)
            {
                var start = i * MAX_PER_BATCH;                
                var len = Mathf.Min(totalLen - start, MAX_PER_BATCH);
                var task = new FacebookBatchDisplayNameAndImageRequest(ids.GetRange(start, len), "normal");
                // task is declared inside the loop body, so each handler reads its own batch's
                // results.
                task.TaskCompleted += _ =>
                {
                    foreach(var kvp in task.Results)
                    {
                        try
                        {
                            // Reply keys are the stripped ids, which idMap turns back into the
                            // caller's keys before writing into Results.
                            Results[idMap[kvp.Key]].Name = Data.Opt<string>(kvp.Value, "name", string.Empty);
                            Results[idMap[kvp.Key]].ImageUri = Data.Opt(kvp.Value, "picture", string.Empty);
                        }
                        catch (Exception)
                        {
                            logger.Error("Failed to get user info from facebook {0}", idMap[kvp.Key] );
                            
                            // A bad entry drops only that id from Results; the rest of the batch
                            // is still applied.
                            Results.Remove(idMap[kvp.Key]);
                        }
                    }
                };
                groupTask.AddTask(task);
            }
            groupTask.TaskCompleted += _ => Complete();
            groupTask.TaskError += delegate
            {
                // Takes the error from the first failed task that is a FacebookGraphRequest.
                ErrorResult = groupTask.FailedTasks
                    .OfType<FacebookGraphRequest>()
                    .First().ErrorResult;
                Error();
            };
            groupTask.StartTask();
        }

        private string SanitizeId(string fbid) 
        {
            // Only a leading "fb" is removed; any other id is returned unchanged.
            return (fbid.StartsWith("fb")) ? fbid.Substring(2) : fbid;
        }
    } 
}
