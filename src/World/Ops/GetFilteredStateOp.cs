/*
 * Named async op that asks the server for the given paths of several users' state, sending the ids
 * and paths under "ids" and "paths". MapErrorCode turns the server's numeric error code into a
 * typed world exception.
 */
using System.Collections.Generic;

using gs;
using gs.data;

using Kitty.AsyncTasks;
using Kitty.Social.World.Exceptions;

namespace Kitty.Social.World.Ops
{
    public class GetFilteredStateOp : NamedAsyncOpTask
    {
        public GetFilteredStateOp(string[] userIds, string[] paths) : base("GetFilteredState", (Dictionary<string, object>)Data.Obj(
            "ids",      userIds,
            "paths",    paths
        ))
        {
        }

        protected override APIError MapErrorCode(object errorData)
        {
            // A missing "error" entry defaults to 0 and falls to the base mapping; code 1 gives
            // InvalidUserException and code 2 gives InvalidStateException.
            switch (errorData.Opt("error", 0))
            {
                case 1:
                    return new InvalidUserException(errorData);

                case 2:
                    return new InvalidStateException(errorData);

                default:
                    return base.MapErrorCode(errorData);
            }
        }
    }
}
