/*
 * Creates the "competitions.FillBucket" operation, packing the task id, bucket index and user id
 * into its argument map, with the user id's flag set only when no player id is given.
 */
namespace Kitty.Social.Competitions.Ops {
    using Core;
    using System.Runtime.CompilerServices;

    public class FillBucketOp : CompetitionOp {
        public FillBucketOp(string taskId, int bucketIndex, string playerId = null) : base("competitions.FillBucket", DictionaryUtils.ObjOpt(new object[] { 
                "taskid", taskId, false, "bucketindex", bucketIndex, false, "userid", playerId, playerId == null }))
        {
        }
    }
}
