/*
 * Item definition read from debrisclearers.<id>; its CacheGSData override only defers to ItemDef
 * and adds no fields of its own.
 */
using gs;
using gs.log;
using gs.util;
using gs.data;


using Kitty.Managers;

namespace Kitty.DataModel
{
    public class DebrisClearerDef : ItemDef
    {
        public const string CONFIG_PATH = "debrisclearers";

        public DebrisClearerDef(string id)
            : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
        }
    }
}
