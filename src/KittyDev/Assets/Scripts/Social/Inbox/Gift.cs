using System;
using System.Collections.Generic;
using gs.data;

namespace Kitty.Social.Inbox
{
    /// <summary>
    /// A gift to be dispatched in a message
    /// </summary>
    public class Gift
    {
        /// <summary>
        /// These keys are shared by ToJson and FromJson, so a gift written by one can be read back
        /// by the other.
        /// </summary>
        private const string TYPE_PATH = "subType";
        private const string QUANTITY_PATH = "quantity";
        private const string IS_FREE_PATH = "isFree";

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="type">Gift type.</param>
        /// <param name="quantity">Gift quantity.</param>
        /// <param name="isFree">Is free? If so, message isn't shown as an alert until message is opened.</param>
        public Gift(string type, long quantity, bool isFree = true)
        {
            Type = type;
            Quantity = quantity;
            IsFree = isFree;
        }

        /// <summary>
        /// Gets the type of gift.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; private set; }

        /// <summary>
        /// Gets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public long Quantity { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is free. This means that the message is opened immediately upon receit instead
        /// of being displayed as an alert.
        /// </summary>
        /// <value><c>true</c> if this instance is free; otherwise, <c>false</c>.</value>
        public bool IsFree { get; private set; }

        /// <summary>
        /// Create a gift from JSON
        /// </summary>
        /// <param name="json">Json.</param>
        public static Gift FromJson(object json)
        {
            // A missing key returns null rather than throwing. All three keys are required,
            // including isFree, even though the constructor defaults it.
            if (!Data.Has(json, TYPE_PATH) || !Data.Has(json, QUANTITY_PATH) || !Data.Has(json, IS_FREE_PATH))
            {
                return null;
            }

            try
            {
                return new Gift(Data.Get<string>(json, TYPE_PATH),
                                Data.Get<long>(json, QUANTITY_PATH),
                                Data.Get<bool>(json, IS_FREE_PATH));
            }
            catch (Exception ex)
            {
                // Keys that are present but hold values of the wrong type surface as
                // ArgumentException, with the original exception kept as the inner one.
                throw new ArgumentException("Invalid JSON", "json", ex);
            }
        }

        /// <summary>
        /// Converts to JSON.
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, object> ToJson()
        {
            Dictionary<string, object> json = new Dictionary<string, object>();
            json.Add(TYPE_PATH, Type);
            json.Add(QUANTITY_PATH, Quantity);
            json.Add(IS_FREE_PATH, IsFree);
            return json;
        }
    }
}
