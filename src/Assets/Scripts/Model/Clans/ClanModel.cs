/*
 * Wraps an untyped clan state object and exposes its pending join requests as user id to timestamp
 * pairs stored under clanjoinrequests.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

namespace Kitty.DataModel.Clans
{
    public class ClanModel
    {
        public const string CLAN_MODEL_PATH = "clan";
        private const string JOIN_REQUEST_PATH = "clanjoinrequests";

        public ClanModel(object data)
        {
            this.State = data;
        }

        public object State { get; private set; }

        //<UserId, timestamp>
        public Dictionary<string, long> JoinRequestTimestamps
        {
            get
            {
                // Casts each stored value to long and returns an empty dictionary when nothing is
                // stored; the setter writes the whole dictionary back.
                return GSUtils.OptDictionary(State, JOIN_REQUEST_PATH,
                    x => (long)x,
                    new Dictionary<string, long>());
            }
            set
            {
                GSUtils.SetTypedDictionary(State, JOIN_REQUEST_PATH, value);
            }
        }
    }
}
