namespace Kitty.DataModel {
    using System.Collections.Generic;
    using gs;
    using gs.data;
    using gs.log;
    using Kitty.Managers;

    /// <summary>
    /// XP thresholds per level, read from config keys "l1", "l2", and so on. Each level spans from
    /// its own threshold to one less than the next. The last level's range is only its own
    /// threshold.
    /// </summary>
    public class XPCurveDef : BaseDefinition {

        private const int MAX_ENTRIES = 10000; //must keep a limit
        private const string PREFIX = "l";

        private XPCurveEntry[] xpCurve = null;
        private int maxLevel = 1;
        private static Logger logger = LoggerFactory.GetLogger<XPCurveDef>();

        public class XPCurveEntry {
            public readonly int Level;
            public readonly long MinXp;
            public readonly long MaxXp;

            public XPCurveEntry(int level, long minXp, long maxXp) {
                Level = level;
                MinXp = minXp;
                MaxXp = maxXp;
            }

            public override string ToString() {
                return string.Format("Level:{0}, Min XP:{1}, Max XP:{2}", Level, MinXp, MaxXp);
            }
        }

        public XPCurveDef(string fullConfigPath) : base(null) {
            this.fullConfigPath = fullConfigPath;

            CacheGSData(); //For it to be ready when first feature query comes in (keep hard refs for caching to stay on for life of App)
        }
        



        protected override void CacheGSData() {
            base.CacheGSData();
            xpCurve = null;
            // This only logs. The Data.Get below still runs against the missing path.
            if(!KittyDataManager.Config.ContainsKey(fullConfigPath)) {
                logger.Error("Path {0} missing from config.", fullConfigPath);
            }
            Dictionary<string, object> curveAsObj = Data.Get<Dictionary<string, object>>(KittyDataManager.Config, fullConfigPath);
            List<long> xpEntries = new List<long>();
            // Reading stops at the first gap, so "l1", "l2", "l4" yields two levels. At most
            // MAX_ENTRIES - 1 keys are read.
            for(uint i = 1; i < MAX_ENTRIES; ++i) {
                string xpString = PREFIX + i.ToString();
                if(!curveAsObj.ContainsKey(xpString)) {
                    break;
                }
                xpEntries.Add(Data.Get<long>(curveAsObj, xpString));
            }

            xpCurve = new XPCurveEntry[xpEntries.Count];
            for(int i = 0; i < xpEntries.Count; ++i) {
                long minXpThreshold = xpEntries[i];
                long maxXpThreshold = minXpThreshold;
                if(i < xpEntries.Count - 1) {
                    // Example: thresholds 0, 100, 250 give level 1 = 0..99, level 2 = 100..249 and
                    // level 3 = 250..250.
                    maxXpThreshold = xpEntries[i + 1] - 1;
                }
                xpCurve[i] = new XPCurveEntry(i + 1, minXpThreshold, maxXpThreshold);
            }

            if(xpCurve.Length > 0) {
                // When the curve is empty, maxLevel keeps its previous value.
                maxLevel = xpCurve[xpCurve.Length - 1].Level;
            }
        }



        //Updates xp curve data. UserStateModel and XPCurveDef are mutual dependencies and at times data can be a bit out of sync.
        //Roll on during Init, and when UserStateModel gets requested again (although it might cause a problem with level up animations
        //as level up animation triggers by matching the level in the bootstrap and the one in user_state)
        public void UpdateBasedOnUserState(int currentLevel, long currentXp){
            XPCurveEntry updatedCurveEntry = GetLevelEntry (currentXp);
            // Nothing changes when the XP already maps to the user's level or higher.
            if (updatedCurveEntry.Level >= currentLevel) {
                return;
            }

            XPCurveEntry newMaxCurveEntry = GetLevelEntryByLevel (currentLevel);

            // The merged entry is labelled currentLevel. It spans from the min of the XP's level
            // to the max of currentLevel.
            XPCurveEntry newUpdatedCurveEntry = new XPCurveEntry (currentLevel, updatedCurveEntry.MinXp, newMaxCurveEntry.MaxXp);

            int levelDiff = newMaxCurveEntry.Level - updatedCurveEntry.Level;

            // Example: entries 1..5, XP maps to 2 and the user is at 4. Levels 2 to 4 collapse
            // into one entry, leaving 5 - 2 = 3 entries: 1, the merged 4, and 5.
            int currentSize = xpCurve.Length - levelDiff;

            XPCurveEntry[] newXpCurve = new XPCurveEntry[currentSize];

            for (int oldi = 0, newi = 0; oldi < xpCurve.Length && newi < currentSize; oldi++) {
                XPCurveEntry oldEntry = xpCurve [oldi];

                // Levels outside the merged span are copied as they are, and levels strictly
                // between are dropped.
                if (oldEntry.Level < updatedCurveEntry.Level || oldEntry.Level > currentLevel) {
                    newXpCurve [newi++] = xpCurve [oldi];
                } else if (oldEntry.Level == updatedCurveEntry.Level) {
                    newXpCurve [newi++] = newUpdatedCurveEntry;
                }
            }

            xpCurve = newXpCurve;
        }
            
        public int GetLevel(long xp) {
            XPCurveEntry levelEntry = GetLevelEntry(xp);
            if(levelEntry != null) {
                return levelEntry.Level;
            }
            // This also covers an empty curve and XP below the first threshold.
            return 1; //Must always be 1 if not found, all users start at level 1
        }

        /// <summary>
        /// Returns null when the curve is empty or the XP is below the first threshold.
        /// </summary>
        public XPCurveEntry GetLevelEntry(long xp) {
            //Go in reverse to find level (highest to lowest)
            for(int i = xpCurve.Length - 1; i >= 0; --i) {
                XPCurveEntry currEntry = xpCurve[i];
                if(xp >= currEntry.MinXp) {
                    return currEntry;
                }
            }
            return null; //Not found - should never be
        }

        /// <summary>
        /// Returns null only when the curve is empty.
        /// </summary>
        public XPCurveEntry GetLevelEntryByLevel(int level) {
            if(xpCurve.Length == 0) {
                return null;
            }
            for(int i = 0; i < xpCurve.Length; ++i) {
                if(xpCurve[i].Level == level) {
                    return xpCurve[i];
                }
            }
            //Not found, means asking for a level beyond what the config has so just return the last entry
            return xpCurve[xpCurve.Length - 1];
        }

        public long GetNextLevelXp(int level) {
            // At the cap there is no next level, so the current level's own threshold is returned.
            if(level == maxLevel) {
                return GetLevelEntryByLevel(level).MinXp;
            }
            return GetLevelEntryByLevel(level + 1).MinXp;
        }

        public int MaxLevel {
            get {
                return maxLevel;
            }
        }
    }
}
