using System.Collections.Generic;
using System.Linq;

namespace Kitty.DataModel
{
    /// <summary>The untimed (train) orders curve: one entry per level step, in the config's order.</summary>
    public class UntimedOrdersCurveDef
    {
        public UntimedOrdersCurveDef(IList<object> data)
        {
            UntimedOrdersCurveEntryDefs = (data ?? new List<object>())
                .Select(x => new UntimedOrdersCurveEntryDef(x as IDictionary<string, object>))
                .ToArray();
        }

        public UntimedOrdersCurveEntryDef[] UntimedOrdersCurveEntryDefs { get; private set; }
    }
}
