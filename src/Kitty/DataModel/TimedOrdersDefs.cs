using System.Collections.Generic;
using UnityEngine;

namespace Kitty.DataModel
{
    /// <summary>
    /// The timed orders' definitions (the asset Resources/Data/TimedOrdersDefs): the goods an order may ask for
    /// (ItemIds; a level entry names them by index) and, per player level, one entry per order set with its
    /// rewards and the goods' weights and counts.
    /// </summary>
    public class TimedOrdersDefs : ScriptableObject
    {
        public const string RESOURCE_PATH = "Data/TimedOrdersDefs";

        [SerializeField]
        public string[] ItemIds = new string[0];

        [SerializeField]
        public List<TimedOrdersLevelEntryDef> LevelEntryDefs = new List<TimedOrdersLevelEntryDef>();
    }
}
