/*
 * Loads one quest badge entry from the config node "questbadges.<id>" and keeps its localisation
 * id and color string for later reads. The constructor sets that path before caching, so both
 * lookups in CacheGSData resolve under that node.
 */
using gs;
using log = gs.log;

namespace Kitty.DataModel
{
    public class QuestBadgesDef : BaseDefinition
    {
        public const string CONFIG_PATH = "questbadges";

        public const string BADGE_LOC = "loc";

        public const string BADGE_COLOR = "color";

        private static log.Logger logger = LoggerFactory.GetLogger<QuestBadgesDef>();

        private string cachedTextLocId;

        private string cachedColor;

        public QuestBadgesDef(string id)
            : base(id)
        {
            this.fullConfigPath = CONFIG_PATH + "." + id;
            this.CacheGSData();
        }

        protected override void CacheGSData()
        {
            string textId;
            // A missing or unreadable loc entry only logs an error; construction still succeeds
            // and TextLocId stays null.
            if (this.TryGetConfigProperty(BADGE_LOC, out textId))
            {
                this.cachedTextLocId = textId;
            }
            else
            {
                QuestBadgesDef.logger.Error("Entry with id: {0} has invalid loc tag", this.id);
            }

            string color;
            // Same rule as for the loc tag: on failure Color stays null, so callers must handle a
            // badge without a color.
            if (this.TryGetConfigProperty(BADGE_COLOR, out color))
            {
                this.cachedColor = color;
            }
            else
            {
                QuestBadgesDef.logger.Error("Entry with id: {0} has invalid color", this.id);
            }
        }

        public string TextLocId
        {
            get
            {
                return this.cachedTextLocId;
            }
        }

        public string Color
        {
            get
            {
                return this.cachedColor;
            }
        }
    }
}
