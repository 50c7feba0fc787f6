/*
 * Holds a shindig's order configuration and fills it in InitFromJson from a config dictionary. The
 * configuration has three parts: a trash cooldown in seconds, the order entries to choose from,
 * and the point ranges for each difficulty. The point ranges are also exposed as a map keyed by
 * difficulty, built lazily on first read. ShindigOrdersModel reads the entries and this map when
 * it creates orders.
 */
using gs;
using gs.data;
using UnityEngine;

namespace Kitty.Shindigs.Common.Orders
{
    public class ShindigOrdersDef : ScriptableObject
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<ShindigOrdersDef>();

        private const string TRASH_COOLDOWN_TIME_PATH = "orders.order-trash-cooldown.value";

        private const string ORDER_ENTRY_PATH = "orderentries";

        private const string ORDER_POINTS_PATH = "orderdifficultypoints";

        [SerializeField]
        private int trashCooldownTime;

        [SerializeField]
        private ShindigOrderEntryDef[] orderEntries;

        [SerializeField]
        private ShindigOrderDifficultyPointsDef[] orderDifficultyPoints;

        /// <summary>
        /// Built on the first read of OrderDifficultyPointsMap and reused on every later read.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, ShindigOrderDifficultyPointsDef> orderDifficultyPointsMap;

        public int TrashCooldownTime
        {
            get
            {
                return this.trashCooldownTime;
            }
        }

        public ShindigOrderEntryDef[] OrderEntries
        {
            get
            {
                return this.orderEntries;
            }
        }

        public System.Collections.Generic.Dictionary<string, ShindigOrderDifficultyPointsDef> OrderDifficultyPointsMap
        {
            get
            {
                // The first entry for a difficulty wins. If two entries both say "hard", the first
                // is stored and the second is logged and skipped.
                if (this.orderDifficultyPointsMap == null)
                {
                    this.orderDifficultyPointsMap = new System.Collections.Generic.Dictionary<string, ShindigOrderDifficultyPointsDef>();
                    for (int i = 0; i < this.orderDifficultyPoints.Length; i++)
                    {
                        ShindigOrderDifficultyPointsDef shindigOrderDifficultyPointsDef = this.orderDifficultyPoints[i];
                        if (!this.orderDifficultyPointsMap.ContainsKey(shindigOrderDifficultyPointsDef.Difficulty))
                        {
                            this.orderDifficultyPointsMap.Add(shindigOrderDifficultyPointsDef.Difficulty, shindigOrderDifficultyPointsDef);
                        }
                        else
                        {
                            ShindigOrdersDef.logger.Error("Difficulty key '{0}' already exists in the map! Skipping!", new object[]
                            {
                                shindigOrderDifficultyPointsDef.Difficulty
                            });
                        }
                    }
                }
                return this.orderDifficultyPointsMap;
            }
        }

        public string AnalyticsTrackingId
        {
            get;
            set;
        }

        public void InitFromJson(System.Collections.Generic.IDictionary<string, object> data)
        {
            // A null input is treated as an empty object, so every field falls back to its default
            // below.
            System.Collections.Generic.IDictionary<string, object> data2 = data ?? Data.Obj(new object[0]);
            string text = Data.Opt<string>(data2, "orders.order-trash-cooldown.value", null);
            // A missing or empty cooldown string gives 0 seconds. Otherwise
            // TimeUtils.FormattedTimeToSeconds converts the formatted time text to seconds.
            if (string.IsNullOrEmpty(text))
            {
                this.trashCooldownTime = 0;
            }
            else
            {
                this.trashCooldownTime = Core.TimeUtils.FormattedTimeToSeconds(text, true);
            }
            // A missing array yields an empty one. Each element is cast directly to a dictionary,
            // so an element that is not a dictionary throws here.
            this.orderEntries = Core.GSUtils.OptArray<ShindigOrderEntryDef>(data2, "orderentries", (object x) =>
            {
                return new ShindigOrderEntryDef((System.Collections.Generic.IDictionary<string, object>)x);
            }, new ShindigOrderEntryDef[0]);
            this.orderDifficultyPoints = Core.GSUtils.OptArray<ShindigOrderDifficultyPointsDef>(data2, "orderdifficultypoints", (object x) =>
            {
                // Unlike the entries above, this uses "as", so a non-dictionary element reaches
                // the constructor as null instead of failing at the cast.
                return new ShindigOrderDifficultyPointsDef(x as System.Collections.Generic.IDictionary<string, object>);
            }, new ShindigOrderDifficultyPointsDef[0]);
        }
    }
}
