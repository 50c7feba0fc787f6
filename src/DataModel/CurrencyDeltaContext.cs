/*
 * Describes one currency change as a type, subtype, old value and new value, and raises Applied
 * when Apply is called; handlers attached to Applied carry out the change, since Apply itself
 * changes nothing.
 */
using System;

namespace Kitty.DataModel
{
    public class CurrencyDeltaContext : IDeltaContext
    {
        /// <summary>
        /// Starting with an empty handler lets Apply raise the event without checking for null.
        /// </summary>
        public event EventHandler Applied = (@object, e) => { };

        public string CurrencyType { get; private set; }
        public string CurrencySubtype { get; private set; }

        public int OldValue { get; private set; }

        public int NewValue { get; private set; }

        /// <summary>
        /// Widened to long before subtracting, so extreme ints cannot overflow; for example,
        /// int.MaxValue minus int.MinValue gives 4294967295.
        /// </summary>
        public long DeltaValue { get { return (long)NewValue - OldValue; } }

        public CurrencyDeltaContext(string currencyType, string currencySubtype, int oldValue, int newValue)
        {
            CurrencyType = currencyType;
            CurrencySubtype = currencySubtype;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public void Apply()
        {
            Applied(this, EventArgs.Empty);
        }
    }
}
