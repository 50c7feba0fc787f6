/*
 * Keeps the player's account progress and money in one shared model whose getters read the gs
 * state on each call. Init must run before xp changes: it creates the account map if needed, marks
 * a first session, and loads the xp and soft-currency-cap curves. It also seeds missing storage
 * capacities and sets the coin cap for the level. AddXp and OverrideLevel both end in
 * SetXpAndLevel, which writes xp and level, re-derives the coin cap on a level change, then raises
 * ModelChanged and XpChangedEvent. CurrencyAdd and CurrencyConsume both end in SetBalance, which
 * writes the wallet balance and raises CurrencyChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;
using gs.log;
using Kitty.Analytics;
using Kitty.Managers;

namespace Kitty.DataModel
{
    /// <summary>
    /// The player's account: level and xp (state "account.level", "account.xp", levels from the xp curve at
    /// config "accountxpcurve"), currency balances (the gs wallet's state "currencies.&lt;type&gt;.balance") and
    /// the attributes that limit the player: the soft currency cap (config "softcurrencycapcurve", by level) and
    /// the goods and building material storage capacities (state "account.attributes"; they start at tier 1 of
    /// config "storageupgradecurve" and storage upgrades raise them with UpdateAttributeValues).
    /// Changes are written to the state at once and announced with their delta context; the caller applies
    /// the context when the change is shown.
    /// </summary>
    public class PlayerModel : BaseModel
    {
        /// <summary>
        /// The private constructor uses this as fullStatePath; Init creates the map at this path
        /// when it is missing.
        /// </summary>
        public const string STATE_PATH = "account";
        public const string LEVEL_KEY = "level";
        public const string XP_KEY = "xp";
        public const string INSTALL_TIMESTAMP_KEY = "installts";
        public const string CONFIRM_GEM_SPEND_KEY = "confirmgemspend";
        public const string ATTRIBUTES_KEY = "attributes";
        /// <summary>
        /// Attribute keys are dotted paths inside the account map, so coin capacity lives at
        /// "attributes.coincapacity" there.
        /// </summary>
        public const string COIN_CAPACITY_KEY = ATTRIBUTES_KEY + ".coincapacity";
        public const string GOODS_STORAGE_CAPACITY_KEY = ATTRIBUTES_KEY + ".goodsstoragecapacity";
        public const string BUILDING_MATERIALS_STORAGE_CAPACITY_KEY = ATTRIBUTES_KEY + ".buildingmaterialsstoragecapacity";
        /// <summary>
        /// Filled with a currency type, "soft" gives "currencies.soft.balance", a path in the root
        /// state rather than in the account map.
        /// </summary>
        public const string CURRENCY_BALANCE_PATH_FORMAT = "currencies.{0}.balance";

        public const string XP_CURVE_CONFIG_PATH = "accountxpcurve";
        public const string SOFT_CURRENCY_CAP_CURVE_CONFIG_PATH = "softcurrencycapcurve";

        private static readonly Logger logger = LoggerFactory.GetLogger<PlayerModel>();

        private static PlayerModel instance;

        /// <summary>When set, quest gating is ignored (debug).</summary>
        public static bool SkipQuests;

        /// <summary>Attribute values to set; the ones left null are not changed.</summary>
        public class AttributeVo
        {
            /// <summary>
            /// A null field means that attribute is left alone. UpdateAttributes fills only
            /// CoinCapacity.
            /// </summary>
            public int? CoinCapacity;
            public int? GoodsStorageCapacity;
            public int? BuildingMaterialsStorageCapacity;
        }

        /// <summary>
        /// Both curves stay null until Init. AddXp and OverrideLevel need Init first, and
        /// UpdateAttributes does nothing before it.
        /// </summary>
        private XPCurveDef accountXpCurve;
        private SoftCurrencyCapCurveDef softCurrencyCapCurve;

        /// <summary>
        /// Each event fires after its value is written to the state, so handlers see the new value
        /// through the getters.
        /// </summary>
        public event Action<XpDeltaContext> XpChangedEvent;
        public event Action<CurrencyDeltaContext> CurrencyChangedEvent;
        public event Action<int> SoftCurrencyCapacityChangedEvent;
        public event Action<int> GoodsStorageCapacityChangedEvent;
        public event Action<int> BuildingMaterialsStorageCapacityChangedEvent;

        private PlayerModel()
        {
            fullStatePath = STATE_PATH;
        }

        public static PlayerModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayerModel();
                }
                return instance;
            }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        /// <summary>True when this session started the account (a new player).</summary>
        public bool IsInstall { get; private set; }

        public XPCurveDef AccountXpCurve
        {
            get { return accountXpCurve; }
        }

        public SoftCurrencyCapCurveDef SoftCurrencyCapCurve
        {
            get { return softCurrencyCapCurve; }
        }

        public int Level
        {
            // Level defaults to 1 and Xp to 0 when the account map or the key is missing.
            get { return State == null ? 1 : Data.Opt<int>(State, LEVEL_KEY, 1); }
        }

        public int Xp
        {
            get { return State == null ? 0 : Data.Opt<int>(State, XP_KEY, 0); }
        }

        public int MaxLevel
        {
            // Before Init no curve is loaded, and MaxLevel reports the current level.
            get { return accountXpCurve == null ? Level : accountXpCurve.MaxLevel; }
        }

        public bool ConfirmGemSpend
        {
            // Gem spend confirmation is on unless the state turned it off, including when there is
            // no account map.
            get { return State == null || Data.Opt<bool>(State, CONFIRM_GEM_SPEND_KEY, true); }
            set { SetStateProperty(CONFIRM_GEM_SPEND_KEY, value); }
        }

        public int CoinCapacity
        {
            // Capacities read 0 until written: coin capacity by UpdateAttributes, the storage ones
            // by Init's defaults or UpdateAttributeValues.
            get { return State == null ? 0 : Data.Opt<int>(State, COIN_CAPACITY_KEY, 0); }
        }

        public int GoodsStorageCapacity
        {
            get { return State == null ? 0 : Data.Opt<int>(State, GOODS_STORAGE_CAPACITY_KEY, 0); }
        }

        public int BuildingMaterialsStorageCapacity
        {
            get { return State == null ? 0 : Data.Opt<int>(State, BUILDING_MATERIALS_STORAGE_CAPACITY_KEY, 0); }
        }

        /// <summary>(Re)reads the account from the player's state and the curves from the config.</summary>
        public void Init()
        {
            // When the account map is missing, a new empty one is put at "account" in the root
            // state and filled below.
            IDictionary<string, object> state = State;
            if (state == null)
            {
                state = new Dictionary<string, object>();
                Data.Set(GS.Api.State, STATE_PATH, state);
            }
            // A first session is recognised by the missing install timestamp. It is written right
            // after, so every later Init finds it and IsInstall is false.
            IsInstall = !Data.Has(state, INSTALL_TIMESTAMP_KEY);
            if (IsInstall)
            {
                // The timestamp is milliseconds since the Unix epoch, in UTC.
                Data.Set(state, INSTALL_TIMESTAMP_KEY, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
            }
            Data.GetOSD(state, LEVEL_KEY, 1L);
            Data.GetOSD(state, XP_KEY, 0L);

            accountXpCurve = new XPCurveDef(XP_CURVE_CONFIG_PATH);
            accountXpCurve.UpdateBasedOnUserState(Level, Xp);
            softCurrencyCapCurve = new SoftCurrencyCapCurveDef(SOFT_CURRENCY_CAP_CURVE_CONFIG_PATH);

            // Storage capacities are seeded only when one is missing. SetDefaultCapacity skips a
            // key that is present, so upgraded values are not reset.
            if (!Data.Has(state, GOODS_STORAGE_CAPACITY_KEY) || !Data.Has(state, BUILDING_MATERIALS_STORAGE_CAPACITY_KEY))
            {
                StorageUpgradeCurveDef storageCurve = new StorageUpgradeCurveDef(StorageUpgradeCurveDef.CONFIG_PATH);
                SetDefaultCapacity(state, GOODS_STORAGE_CAPACITY_KEY, storageCurve, "goods");
                SetDefaultCapacity(state, BUILDING_MATERIALS_STORAGE_CAPACITY_KEY, storageCurve, "build-mat");
            }
            // Runs on every Init, so the coin cap follows the level loaded from the state.
            UpdateAttributes();
        }

        /// <summary>Recomputes the attributes that follow the level (the soft currency cap).</summary>
        public void UpdateAttributes()
        {
            if (softCurrencyCapCurve == null)
            {
                return;
            }
            // Only the coin capacity comes from the level here; storage capacities are untouched.
            UpdateAttributeValues(new AttributeVo { CoinCapacity = softCurrencyCapCurve.GetSoftCurrencyCapForLevel() });
        }

        /// <summary>Sets the given attributes and announces the ones that changed.</summary>
        public void UpdateAttributeValues(AttributeVo values)
        {
            if (values == null)
            {
                return;
            }
            // Each value is written and announced only when it differs, so repeating the same
            // values raises no capacity event. ModelChanged below is raised on every call
            // regardless.
            if (values.CoinCapacity.HasValue && values.CoinCapacity.Value != CoinCapacity)
            {
                Data.Set(State, COIN_CAPACITY_KEY, values.CoinCapacity.Value);
                Raise(SoftCurrencyCapacityChangedEvent, values.CoinCapacity.Value);
            }
            if (values.GoodsStorageCapacity.HasValue && values.GoodsStorageCapacity.Value != GoodsStorageCapacity)
            {
                Data.Set(State, GOODS_STORAGE_CAPACITY_KEY, values.GoodsStorageCapacity.Value);
                Raise(GoodsStorageCapacityChangedEvent, values.GoodsStorageCapacity.Value);
            }
            if (values.BuildingMaterialsStorageCapacity.HasValue && values.BuildingMaterialsStorageCapacity.Value != BuildingMaterialsStorageCapacity)
            {
                Data.Set(State, BUILDING_MATERIALS_STORAGE_CAPACITY_KEY, values.BuildingMaterialsStorageCapacity.Value);
                Raise(BuildingMaterialsStorageCapacityChangedEvent, values.BuildingMaterialsStorageCapacity.Value);
            }
            DispatchModelChanged();
        }

        /// <summary>Adds xp (negative takes it away, not below 0); the level follows the xp curve.</summary>
        public XpDeltaContext AddXp(long xp)
        {
            long oldXp = Xp;
            // Xp is floored at 0: 120 xp minus 500 leaves 0, not -380.
            long newXp = Math.Max(0L, oldXp + xp);
            XPCurveDef.XPCurveEntry oldEntry = accountXpCurve.GetLevelEntryByLevel(Level);
            // When the curve has no entry for the new xp, the level stays where it was.
            XPCurveDef.XPCurveEntry newEntry = accountXpCurve.GetLevelEntry(newXp) ?? oldEntry;
            if (newEntry.Level < oldEntry.Level && xp >= 0)
            {
                // The level was set above what the xp gives (OverrideLevel): gaining xp never lowers it.
                newEntry = oldEntry;
            }
            return SetXpAndLevel(oldXp, newXp, oldEntry, newEntry);
        }

        /// <summary>Sets the level, with the xp that level starts at if the player has less.</summary>
        public XpDeltaContext OverrideLevel(int level)
        {
            long oldXp = Xp;
            XPCurveDef.XPCurveEntry oldEntry = accountXpCurve.GetLevelEntryByLevel(Level);
            XPCurveDef.XPCurveEntry newEntry = accountXpCurve.GetLevelEntryByLevel(level);
            // Xp is raised to the level's minimum but never lowered. With a minimum of 300, xp 200
            // becomes 300, while xp 450 stays 450.
            long newXp = Math.Max(oldXp, newEntry.MinXp);
            return SetXpAndLevel(oldXp, newXp, oldEntry, newEntry);
        }

        public bool IsCurrency(string itemId)
        {
            // Only the ids in CurrencyType.CurrencyTypes count; any other id, or null, is not a
            // currency.
            return itemId != null && CurrencyType.CurrencyTypes.Contains(itemId);
        }

        /// <summary>The balance of a currency (the sub type does not split it).</summary>
        public int CurrencyBalance(string currencyType, string currencySubType = null)
        {
            // Without the gs api or a root state, the balance reads 0.
            IDictionary<string, object> root = GS.Api == null ? null : GS.Api.State;
            return root == null ? 0 : Data.Opt<int>(root, BalancePath(currencyType), 0);
        }

        /// <summary>
        /// Adds to a currency (a negative value takes away, not below 0); with capped, soft currency does not go
        /// over CoinCapacity. Returns null for an unknown currency.
        /// </summary>
        public CurrencyDeltaContext CurrencyAdd(string currencyType, int currencyValue, string currencySubType, bool capped = false, AnalyticsTracking analyticsTracking = null)
        {
            if (!IsCurrency(currencyType))
            {
                logger.Error("CurrencyAdd: {0} is not a currency", currencyType);
                return null;
            }
            int oldValue = CurrencyBalance(currencyType);
            // The sum is taken as long so two large ints cannot overflow, then floored at 0: a
            // balance of 30 plus -50 gives 0.
            long newValue = Math.Max(0L, (long)oldValue + currencyValue);
            if (capped && currencyType == CurrencyType.SOFT && currencyValue > 0)
            {
                // Capping never lowers a balance already over the cap. With cap 1000, 900 plus 300
                // gives 1000, and 1200 plus 50 stays 1200. While CoinCapacity reads 0, a capped
                // gain adds nothing.
                newValue = Math.Max(oldValue, Math.Min(newValue, CoinCapacity));
            }
            // The new value is clamped to int.MaxValue before it is stored.
            CurrencyDeltaContext context = SetBalance(currencyType, currencySubType, oldValue, (int)Math.Min(newValue, int.MaxValue));
            // Analytics is tracked only after the balance is written and CurrencyChangedEvent has
            // fired.
            if (analyticsTracking != null)
            {
                AnalyticsManager.TrackEvent(analyticsTracking);
            }
            return context;
        }

        /// <summary>Spends a currency; returns null (and spends nothing) when the balance is too small.</summary>
        public CurrencyDeltaContext CurrencyConsume(string currencyType, int currencyValue, AnalyticsTracking analyticsTracking = null)
        {
            // Negative amounts are refused. An amount of 0 passes, writes the unchanged balance
            // and still raises CurrencyChangedEvent.
            if (!IsCurrency(currencyType) || currencyValue < 0)
            {
                logger.Error("CurrencyConsume: cannot spend {0} {1}", currencyValue, currencyType);
                return null;
            }
            int oldValue = CurrencyBalance(currencyType);
            // A short balance writes nothing, fires no event and tracks no analytics. Spending 80
            // from a balance of 50 returns null and leaves 50.
            if (oldValue < currencyValue)
            {
                logger.Info("CurrencyConsume: {0} {1} is more than the balance {2}", currencyValue, currencyType, oldValue);
                return null;
            }
            CurrencyDeltaContext context = SetBalance(currencyType, null, oldValue, oldValue - currencyValue);
            if (analyticsTracking != null)
            {
                AnalyticsManager.TrackEvent(analyticsTracking);
            }
            return context;
        }

        private CurrencyDeltaContext SetBalance(string currencyType, string currencySubType, int oldValue, int newValue)
        {
            // The balance goes to the root state as a long, not into the account map, so no
            // ModelChanged is raised for it.
            Data.Set(GS.Api.State, BalancePath(currencyType), (long)newValue);
            CurrencyDeltaContext context = new CurrencyDeltaContext(currencyType, currencySubType, oldValue, newValue);
            Action<CurrencyDeltaContext> handler = CurrencyChangedEvent;
            if (handler != null)
            {
                handler(context);
            }
            return context;
        }

        private XpDeltaContext SetXpAndLevel(long oldXp, long newXp, XPCurveDef.XPCurveEntry oldEntry, XPCurveDef.XPCurveEntry newEntry)
        {
            // Xp and level are both written before any event, so no handler sees one updated
            // without the other.
            Data.Set(State, XP_KEY, newXp);
            Data.Set(State, LEVEL_KEY, (long)newEntry.Level);
            XpDeltaContext context = new XpDeltaContext(oldXp, newXp, oldEntry, newEntry);
            // A level change re-derives the coin cap first, so SoftCurrencyCapacityChangedEvent
            // fires before XpChangedEvent.
            if (newEntry.Level != oldEntry.Level)
            {
                UpdateAttributes();
            }
            // ModelChanged comes before XpChangedEvent. On a level change, UpdateAttributeValues
            // has already raised one as well.
            DispatchModelChanged();
            Action<XpDeltaContext> handler = XpChangedEvent;
            if (handler != null)
            {
                handler(context);
            }
            return context;
        }

        private static void SetDefaultCapacity(IDictionary<string, object> state, string key, StorageUpgradeCurveDef curve, string storageType)
        {
            if (Data.Has(state, key))
            {
                return;
            }
            // Capacity starts at tier 1 of the given storage type; with no such entry it is 0.
            StorageUpgradeCurveDef.StorageUpgradeCurveEntry entry = curve.GetEntry(storageType, 1);
            Data.Set(state, key, entry == null ? 0 : entry.Capacity);
        }

        private static string BalancePath(string currencyType)
        {
            // Builds the wallet path shared by the reads in CurrencyBalance and the writes in
            // SetBalance.
            return string.Format(CURRENCY_BALANCE_PATH_FORMAT, currencyType);
        }

        private static void Raise(Action<int> handler, int value)
        {
            if (handler != null)
            {
                handler(value);
            }
        }
    }
}
