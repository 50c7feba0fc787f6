/*
 * Sends a single clan.change call whose data object holds all four fields.
 */
using System.Collections.Generic;
using gs.clan;
using gs.data;
using Kitty.AsyncTasks;

namespace Kitty.Social.Clans.Ops
{
    /// <summary>Changes the clan's image, description, language and join permission at once.</summary>
    public class ChangeClanOp : GsApiTask<IDictionary<string, object>>
    {
        /// <summary>
        /// The join permission is cast to long, so the enum is sent as its number.
        /// </summary>
        public ChangeClanOp(Clan clan, string displayImage, string description, string language, JoinPermission joinPermission)
            : base(clan.change, Data.Obj(
                "displayImage", displayImage,
                "description", description,
                "language", language,
                "joinPermission", (long)joinPermission))
        {
        }
    }
}
