/*
 * Tracks one customer message's views in a state dictionary. The view count and last-viewed
 * timestamp are read into fields once; their setters update the field and write it back to state
 * only when the value changes. Def looks up the message definition by id and caches it.
 */
using System.Collections.Generic;

using gs.data;

using Kitty.Managers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kitty.DataModel {
  public class CustomerMessageModel : BaseModel {
    public const string STATE_PATH = "customermessages";
    public const string STATE_ENTRY_PATH = "entries";

    public const string DEF_ID_KEY = "didk";
    public const string CURRENT_VIEWS_KEY = "cvs";
    public const string LAST_VIEWED_TIMESTAMP_KEY = "lvts";

    public const int DEFAULT_CURRENT_VIEWS = 0;
    public const long DEFAULT_LAST_VIEWED_TIMESTAMP = 0L;


    public CustomerMessageModel(string id, IDictionary<string, object> state) {
      this.id = id;
      this.stateData = state;
      // With null state, the cached fields keep their zero defaults.
      if (stateData != null) {
        CacheGSData();
      }
    }

    protected override void CacheGSData() {
      // Missing keys fall back to the defaults, so an entry with no "cvs" reads as 0 views.
      cachedCurrentViews = State.Opt(CURRENT_VIEWS_KEY, DEFAULT_CURRENT_VIEWS);
      cachedLastViewedTimestamp = State.Opt(LAST_VIEWED_TIMESTAMP_KEY, DEFAULT_LAST_VIEWED_TIMESTAMP);
    }

    #region Properties
    public string Id {
      get {
        return id;
      }
    }

    public int CurrentViews{
      get {
        return cachedCurrentViews;
      }
      set {
        // Unchanged values skip the state write: setting 3 when the count is already 3 does
        // nothing.
        if (value == cachedCurrentViews) {
          return;
        }

        cachedCurrentViews = value;
        SetStateProperty<int>(CURRENT_VIEWS_KEY, cachedCurrentViews);

      }
    }


    public long LastViewedTimestamp {
      get {
        return cachedLastViewedTimestamp;
      }
      set {
        if (value == cachedLastViewedTimestamp) {
          return;
        }

        cachedLastViewedTimestamp = value;
        SetStateProperty<long>(LAST_VIEWED_TIMESTAMP_KEY, cachedLastViewedTimestamp);
      }
    }

    public CustomerMessageDef Def {
      get {
        // A null lookup isn't cached, so it is retried on each access.
        if (cachedDef != null) {
          return cachedDef;
        }
        cachedDef = CustomerMessagingManager.GetDef(id);
        return cachedDef;
      }
    }


    /// <summary>
    /// Uses the same keys that CacheGSData reads, so a model built on this data starts with these
    /// values.
    /// </summary>
    public static Dictionary<string, object> CreateInitialStateData(int currentViews = DEFAULT_CURRENT_VIEWS, long lastViewedTimestamp = DEFAULT_LAST_VIEWED_TIMESTAMP) {
      var serverData = new Dictionary<string, object>();
      serverData.Add(CURRENT_VIEWS_KEY, currentViews);
      serverData.Add(LAST_VIEWED_TIMESTAMP_KEY, lastViewedTimestamp);
      return serverData;
    }
    #endregion


    #region Private Members
    private string id;
    private int cachedCurrentViews;
    private long cachedLastViewedTimestamp;
    private CustomerMessageDef cachedDef;
    #endregion
  }
}
