using Kitty.Managers;

#pragma warning disable 1591
namespace Kitty.DataModel
{
    /// <summary>
    /// Definition of a quest item
    /// </summary>
    public class QuestItemDef : ItemDef
    {
        public const string CONFIG_PATH = "questitems";

        /// <summary>
        /// Constructor intended for JSON serialization/deserialization.
        /// </summary>
        public QuestItemDef(string id)
            : base(id)
        {
            // The path is "questitems.<id>". This type adds no fields, so caching does only what
            // the base does.
            fullConfigPath = CONFIG_PATH + '.' + id;
            CacheGSData();
        }

        ///<inheritdoc/>
        protected override void CacheGSData()
        {
            base.CacheGSData();
        }
    }
}
