using System;
using gs.data;

namespace Kitty.DataModel
{
    // A delta context carrying an item amount, raising Applied when applied.
    public class ItemDeltaContext : IDeltaContext
    {
        private long amount;

        public ItemDeltaContext(long amount)
        {
            this.amount = amount;
        }
    
        /// <summary>
        /// The empty delegate lets Apply raise without a null check. Unlike EmptyContext, handlers
        /// added after Apply are not called.
        /// </summary>
        public event EventHandler Applied = delegate {};
    
        public long DeltaValue
        {
            get { return amount; }
        }
    
        public void Apply()
        {
            Applied(this, EventArgs.Empty);
        }
    }
}
