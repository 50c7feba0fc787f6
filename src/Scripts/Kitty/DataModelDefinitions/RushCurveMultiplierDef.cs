/*
 * Config-driven multiplier read from rushcurvemultipliers.<id>, optionally decaying linearly
 * toward 1 as the remaining time falls from the decay start to the decay end.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;

using UnityEngine;

using Kitty.Managers;

namespace Kitty.DataModel
{
    public class RushCurveMultiplierDef : BaseDefinition
    {
        public const string CONFIG_PATH = "rushcurvemultipliers";

        public const string MULTIPLIER_KEY = "multiplier";
        public const string DECAY_START_KEY = "decaystart";
        public const string DECAY_END_KEY = "decayend";

        private float cachedMultiplier;
        private long cachedDecayStartSeconds;
        private long cachedDecayEndSeconds;

        public RushCurveMultiplierDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            this.TryGetConfigProperty(MULTIPLIER_KEY, out cachedMultiplier, true);
            this.TryGetConfigProperty(DECAY_START_KEY, out cachedDecayStartSeconds, true);
            this.TryGetConfigProperty(DECAY_END_KEY, out cachedDecayEndSeconds, true);
        }

        public float GetMultiplier(long secondsRemaining)
        {
            // A zero start or end disables decay and returns the full multiplier.
            if (cachedDecayEndSeconds == 0 || cachedDecayStartSeconds == 0)
            {
                return cachedMultiplier;
            }

            // Example: multiplier 3, start 3600, end 600 and 2100 seconds left give t = 1500/3000
            // = 0.5 and a result of 2; at 3600 or more seconds the clamped result is 3, at 600 or
            // less it is 1.
            float t = (secondsRemaining - cachedDecayEndSeconds) / (float)(cachedDecayStartSeconds - cachedDecayEndSeconds);
            t = Mathf.Clamp01(t);
            return 1 + ((cachedMultiplier - 1) * t);
        }
    }
}
