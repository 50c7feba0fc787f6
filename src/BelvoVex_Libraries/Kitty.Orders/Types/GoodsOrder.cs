/*
 * Models a goods order as a list of buckets, each asking for a count of one item, and keeps every
 * value mirrored in a backing state dictionary. Buckets can be rebuilt from raw data, filling in
 * defaults for missing keys, or built from values, in which case only non-default values are
 * written. Changes flow upward: a bucket's rewards model raises ModelChanged and the bucket
 * rewrites its rewards key. The serialized bucket list raises ModelChanged and the order rewrites
 * its buckets key.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Models.Inventory;

namespace Kitty.Orders.Types
{
    /// <summary>
    /// A goods order containing a list of items the player must fulfill within a time limit.
    /// </summary>
    [OrderType(OrderType.Goods)]
    public sealed class GoodsOrder : Order
    {
        /// <summary>
        /// Key under the order's state holding the serialized bucket list.
        /// </summary>
        private const string                                                BUCKETS_PATH = "b";

        private readonly SerializedList<Bucket>                             buckets;

        /// <summary>
        /// One line of a goods order: an item id, a required count, a filled flag and its own
        /// rewards, all stored under short keys in stateData.
        /// </summary>
        public class Bucket : BaseModel
        {
            private const string    ITEM_ID_PATH    = "iid";
            private const string    COUNT_PATH      = "c";
            private const string    FILLED_PATH     = "f";
            private const string    REWARDS_PATH    = "r";
            private const long      DEFAULT_COUNT   = 1;

            private readonly string itemId;
            private readonly long   count;


            private bool                filled;
            private OrderRewards        rewards;


            public string ItemId { get { return itemId; } }

            public long Count { get { return count; } }

            /// <summary>
            /// The setter moves the change subscription from the old rewards to the new one. It
            /// then writes the state at once, so replacing the rewards is recorded even though the
            /// new object has not itself changed.
            /// </summary>
            public OrderRewards Rewards
            {
                get
                {
                    return rewards;
                }
                set
                {
                    if(rewards != value)
                    {
                        if(rewards != null)
                        {
                            rewards.ModelChanged -= OnRewardsChanged;
                        }

                        rewards = value;

                        if(rewards != null)
                        {
                            rewards.ModelChanged += OnRewardsChanged;
                        }
                        
                        OnRewardsChanged(rewards, System.EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Writes the state only when the value actually flips, so repeated assignments do not
            /// rewrite it.
            /// </summary>
            public bool Filled
            {
                get
                {
                    return filled;
                }
                set
                {
                    if(filled != value)
                    {
                        filled = value;
                        this.SetStateProperty(FILLED_PATH, filled);
                    }
                }
            }


            /// <summary>
            /// Reads a stored bucket. A null dictionary becomes an empty one, giving a null item
            /// id, count 1, not filled and rewards built from a missing entry.
            /// </summary>
            public Bucket(IDictionary<string, object> data)
            {
                stateData   = (data ?? Data.Obj());

                itemId      = Data.Opt<string>(stateData, ITEM_ID_PATH);
                count       = Data.Opt(stateData, COUNT_PATH, DEFAULT_COUNT);
                filled      = Data.Opt(stateData, FILLED_PATH, false);

                rewards     = new OrderRewards(Data.Opt<IDictionary<string, object>>(stateData, REWARDS_PATH));
                rewards.ModelChanged += OnRewardsChanged;
            }
            

            /// <summary>
            /// Builds a bucket from values and stores only what differs from the defaults, keeping
            /// the data compact. For example, count 1 with no rewards and not filled stores just
            /// the item id. A null or empty itemId throws ArgumentNullException.
            /// </summary>
            public Bucket(string itemId, long count = DEFAULT_COUNT, OrderRewards rewards = null, bool filled = false)
            {
                if(string.IsNullOrEmpty(itemId))
                {
                    throw new System.ArgumentNullException("itemId");
                }

                stateData   = Data.Obj(ITEM_ID_PATH, itemId);

                this.itemId = itemId;
                this.count  = count;

                if(count != DEFAULT_COUNT)
                {
                    Data.Set(stateData, COUNT_PATH, count);
                }

                // Null rewards become an empty rewards model, so the subscription below and later
                // reads never see null.
                this.rewards = rewards ?? new OrderRewards(Data.Obj());

                if(this.rewards.State.Any())
                {
                    Data.Set(stateData, REWARDS_PATH, this.rewards.State);
                }

                this.rewards.ModelChanged += OnRewardsChanged;

                if(filled)
                {
                    this.filled = filled;
                    Data.Set(stateData, FILLED_PATH, true);
                }
            }


            public long GetOwnedCount(IInventoryManager inventory)
            {
                return inventory.InventoryItemCount(itemId);
            }


            /// <summary>
            /// True when the inventory holds at least the required count; for example, a count of 5
            /// with 3 owned gives false.
            /// </summary>
            public bool GetCanBeFilled(IInventoryManager inventory)
            {
                return GetOwnedCount(inventory) >= this.count;
            }


            /// <summary>
            /// Rewrites the rewards key from the current state, or from an empty object when
            /// rewards is null. The predicate marks an empty state, matching the constructors,
            /// which store rewards only when they have content.
            /// </summary>
            private void OnRewardsChanged(object sender, System.EventArgs e)
            {
                this.SetStateProperty(REWARDS_PATH, rewards != null ? rewards.State : Data.Obj(), x => !x.Any());
            }
        }

        public IList<Bucket> Buckets { get { return buckets; } }

        /// <summary>
        /// All is true for an empty list, so an order with no buckets counts as filled.
        /// </summary>
        public bool AreAllFilled { get { return buckets.All(x => x.Filled); } }


        /// <summary>
        /// Constructs a new goods order from raw order data.
        /// </summary>
        public GoodsOrder(IDictionary<string, object> data)
            : base(data)
        {
            // Rebuilds each bucket from its raw dictionary entry and serializes each one back
            // through its State, so list changes can be written back under BUCKETS_PATH.
            buckets = new SerializedList<Bucket>(
                Data.Opt<IList<object>>(stateData, BUCKETS_PATH),
                x => new Bucket(x as IDictionary<string, object>),
                x => x.State);
            buckets.ModelChanged += OnBucketsChanged;
        }

        /// <summary>
        /// Construct Goods order with default time limit and start time.
        /// </summary>
        public GoodsOrder(IList<Bucket> buckets)
            : this(null, buckets, System.TimeSpan.Zero, System.DateTime.MinValue)
        {
        }

        /// <summary>
        /// Constructs a new goods order.
        /// </summary>
        public GoodsOrder(OrderRewards rewards, IList<Bucket> buckets, System.TimeSpan timeLimit = new System.TimeSpan(), System.DateTime startedTime = new System.DateTime())
            : base(rewards, timeLimit, startedTime)
        {
            // The buckets key is written only when there is at least one bucket, the same way
            // Bucket skips default values.
            this.buckets = new SerializedList<Bucket>(buckets, x => x.State);

            if(this.buckets.State.Any())
            {
                Data.Set(stateData, BUCKETS_PATH, this.buckets.State);
            }
            this.buckets.ModelChanged += OnBucketsChanged;
        }


        private void OnBucketsChanged(object sender, System.EventArgs e)
        {
            this.SetStateProperty(BUCKETS_PATH, buckets.State, x => !x.Any());
        }
    }
}
