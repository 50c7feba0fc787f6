/*
 * Parses the lobby's data for the player's current clan: an id and a start and end time, each read
 * with Get. The times are converted from epoch milliseconds. ToMap writes the same three keys
 * back, converting the times to milliseconds again. A map from ToMap therefore parses into the
 * same values, apart from any sub-millisecond part of the times.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;

namespace Kitty.Social.Competitions {
    /// <summary>
    /// Data received from lobby for the clan (the player is currently clanned when reaching the lobby)
    /// </summary>
    public class LobbyClanData : IMappable {
        private const string ID_PATH = "id";
        private const string START_TIME_PATH = "starttime";
        private const string END_TIME_PATH = "endtime";

        public LobbyClanData(object data) {
            if (data == null)
                throw new ArgumentNullException("data");

            if ((IDictionary<string, object>)gs.data.Data.As(data) == null)
                throw new ArgumentException("data is not a map", "data");

            this.Id = gs.data.Data.Get<string>(data, ID_PATH);
            // Unlike the competition data, which reads its times with Opt, the lobby times are
            // read with Get.
            this.StartTime = GSUtils.Get<long, DateTime>(data, START_TIME_PATH, Core.DateUtils.FromTimestampMS);
            this.EndTime = GSUtils.Get<long, DateTime>(data, END_TIME_PATH, Core.DateUtils.FromTimestampMS);
        }

        public string Id { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }

        public bool Dirty { get; set; }

        public IDictionary<string, object> ToMap() {
            var data = gs.data.Data.Obj();
            gs.data.Data.Set(data, ID_PATH, Id);
            gs.data.Data.Set(data, START_TIME_PATH, StartTime.ToTimestampMS());
            gs.data.Data.Set(data, END_TIME_PATH, EndTime.ToTimestampMS());
            return data;
        }
    }

}
