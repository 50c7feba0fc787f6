/*
 * Models one order slot in a shindig. It persists its difficulty, order id and trash cooldown in
 * state data, while the parent orders model owns the orders themselves. Completing an order grants
 * each reward through the inventory, marks the rewards claimed, then trashes the order and creates
 * a new one at the same difficulty. Trashing starts a cooldown whose length comes from the parent
 * definition, and creating an order clears it.
 */
using Core;
using Kitty.Analytics;
using Kitty.DataModel;
using Kitty.Managers;
using Kitty.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace Kitty.Shindigs.Common.Orders
{
  public class ShindigOrderSlotModel : BaseModel, IDisposable
  {
    private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShindigOrderSlotModel>();

    public const string DIFFICULTY_PATH = "d";
    public const string ORDER_ID_PATH = "o";
    public const string COOLDOWN_TIMESTAMP_PATH = "cdt";

    private ShindigOrdersModel parentModel = null;

    private long cooldownTimestamp;

    private string difficulty;
    private string orderId;
    private Order order;

    public ShindigOrderSlotModel(IDictionary<string, object> state, ShindigOrdersModel parentModel)
    {
      stateData = state ?? gs.data.Data.Obj();
      this.parentModel = parentModel;
      CacheGSData();
    }

    /// <summary>
    /// Values are assigned through the setters, so when the difficulty key is missing, the Easy
    /// default is written back into state.
    /// </summary>
    protected override void CacheGSData()
    {
      base.CacheGSData();

      Difficulty = stateData.Opt(DIFFICULTY_PATH, ShindigOrderDifficulty.Easy);
      OrderId = stateData.Opt(ORDER_ID_PATH, (string)null);
      CooldownTimestamp = stateData.Opt(COOLDOWN_TIMESTAMP_PATH, 0L);
    }

    public void Dispose()
    {
      parentModel = null;
    }

    public void TrashOrder()
    {
      if (parentModel.TryDeleteOrder(OrderId))
      {
        // The cooldown starts only if the parent deleted the order; the slot then stays empty
        // until CreateOrder runs.
        CooldownTimestamp = ServerTimestampManager.NowTimestamp;
        OrderId = string.Empty;
      }
      else
      {
        logger.Error("Could not trash order with id '{0}'!", OrderId);
      }
    }

    public void CreateOrder()
    {
      string newOrderId;
      if (parentModel.TryCreateOrder(Difficulty, out newOrderId))
      {
        OrderId = newOrderId;
        CooldownTimestamp = 0L;
      }
      else
      {
        logger.Error("Could not create order with difficulty '{0}'!", Difficulty);
      }
    }

    public IEnumerable<IDeltaContext> CompleteOrder()
    {
      if (Order != null)
      {
        List<IDeltaContext> shindigContext = new List<IDeltaContext>();

        foreach (var reward in Order.Rewards.Rewards)
        {
          // Reward amounts are cast to int for the analytics hook and to long for the inventory
          // grant.
          GameBonusHook hook = new GameBonusHook(reward.Key, (int)reward.Value, "shindig", "Collect", parentModel.Def.AnalyticsTrackingId);
          shindigContext.Add(InventoryManager.AddInventoryItem(reward.Key, (long)reward.Value, hook));
        }
        Order.Rewards.Claimed = true;

        // Trash runs before create: the trash sets a cooldown, and a successful create resets it
        // to 0, so a slot with a completed order ends with no cooldown.
        TrashOrder();
        CreateOrder();

        return shindigContext;
      }
      else
      {
        logger.Error("This slot does not have a valid order!");
        return System.Linq.Enumerable.Empty<IDeltaContext>();
      }
    }

    public bool HasOrder
    {
      get
      {
        return !string.IsNullOrEmpty(OrderId);
      }
    }

    public string OrderId
    {
      get
      {
        return orderId;
      }
      private set
      {
        // A changed id drops the cached Order, so the getter fetches the new one from the parent.
        if (value != orderId)
        {
          order = null;
          orderId = value;
          SetStateProperty(ORDER_ID_PATH, value);
        }
      }
    }

    public Order Order
    {
      get
      {
        if (string.IsNullOrEmpty(OrderId))
        {
          return null;
        }

        if (order != null)
        {
          return order;
        }

        // A successful lookup is cached in the order field for later gets.
        if (parentModel.TryGetOrder(OrderId, out order))
        {
          return order;
        }

        return null;
      }
    }

    public bool HasCooldown
    {
      get
      {
        // A timestamp of 0 means no cooldown. Otherwise the cooldown lasts until TrashCooldownTime
        // seconds after the trash time; with a value of 60, it ends one minute after trashing.
        return CooldownTimestamp != 0L && CooldownEndTime > ServerTimestampManager.Now;
      }
    }

    public long CooldownTimestamp
    {
      get
      {
        return cooldownTimestamp;
      }
      private set
      {
        if (cooldownTimestamp != value)
        {
          cooldownTimestamp = value;
          SetStateProperty(COOLDOWN_TIMESTAMP_PATH, value);
        }
      }
    }

    public DateTime CooldownEndTime
    {
      get
      {
        return DateUtils.FromTimestamp(CooldownTimestamp).AddSeconds(parentModel.Def.TrashCooldownTime);
      }
    }

    public string Difficulty
    {
      get
      {
        return difficulty;
      }
      set
      {
        if (difficulty != value)
        {
          difficulty = value;
          SetStateProperty(DIFFICULTY_PATH, value);
        }
      }
    }

    public ShindigOrdersModel ParentModel { get { return parentModel; } }
  }
}
