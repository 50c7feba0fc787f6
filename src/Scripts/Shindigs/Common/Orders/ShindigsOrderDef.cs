/*
 * Defines shindig order configuration parsed from JSON dictionaries: the difficulty names and
 * their order, a point range for each difficulty, and order entries. An order entry reads its id,
 * its difficulty, ideal-time bounds given as formatted time strings, and a numbered list of order
 * systems with weights. Each system becomes a system request definition. Missing data falls back
 * to defaults instead of failing.
 */
using gs.data;
using Kitty.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Shindigs.Common.Orders
{
  public static class ShindigOrderDifficulty
  {
    public static string Easy = "Easy";
    public static string Medium = "Medium";
    public static string Hard = "Hard";

    public static string[] OrderedList = new string[] { Easy, Medium, Hard };
  }

  [Serializable]
  public class ShindigOrderDifficultyPointsDef
  {
    const string DIFFICULTY_PATH = "difficulty";
    const string MIN_PATH = "min";
    const string MAX_PATH = "max";

    [SerializeField] private string difficulty = null;
    public string Difficulty { get { return difficulty; } }

    [SerializeField] private int min = 0;
    public int Min { get { return min; } }

    [SerializeField] private int max = 0;
    public int Max { get { return max; } }

    public ShindigOrderDifficultyPointsDef(System.Collections.Generic.IDictionary<string, object> data)
    {
      // A null dictionary is treated as empty, so every field takes its default: null difficulty
      // and zero min and max.
      System.Collections.Generic.IDictionary<string, object> localData = data ?? gs.data.Data.Obj();

      difficulty = localData.Opt(DIFFICULTY_PATH, (string)null);
      min = localData.Opt(MIN_PATH, 0);
      max = localData.Opt(MAX_PATH, 0);
    }
  }

  [Serializable]
  public class ShindigOrderEntryDef
  {
    static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ShindigOrderEntryDef>();

    const string ID_PATH = "id";
    const string DIFFICULTY_PATH = "difficulty";
    const string MIN_IDEAL_TIME_PATH = "minidealtime";
    const string MAX_IDEAL_TIME_PATH = "maxidealtime";
    const string SYSTEM_FORMAT_PATH = "system{0}";
    const string SYSTEM_WEIGHT_FORMAT_PATH = "systemweight{0}";

    [SerializeField] private string id = null;
    public string Id { get { return id; } }

    [SerializeField] private string difficulty = null;
    public string Difficulty { get { return difficulty; } }

    [SerializeField]
    private int minIdealTime = 0;
    public int MinIdealTime { get { return minIdealTime; } }

    [SerializeField]
    private int maxIdealTime = 0;
    public int MaxIdealTime { get { return maxIdealTime; } }

    /// <summary>
    /// The public field and the property expose the same array; after parsing it is empty rather
    /// than null when no systems are found.
    /// </summary>
    [SerializeField] public ShindigOrderSystemRequestDef[] systems = null;
    public ShindigOrderSystemRequestDef[] Systems { get { return systems; } }

    public ShindigOrderEntryDef(System.Collections.Generic.IDictionary<string, object> data)
    {
      System.Collections.Generic.IDictionary<string, object> localData = data ?? gs.data.Data.Obj();

      id = localData.Opt(ID_PATH, (string)null);
      // Difficulty defaults to Easy when the key is absent.
      difficulty = localData.Opt(DIFFICULTY_PATH, ShindigOrderDifficulty.Easy);

      string minIdealTimeString = localData.Opt(MIN_IDEAL_TIME_PATH, (string)null);
      string maxIdealTimeString = localData.Opt(MAX_IDEAL_TIME_PATH, (string)null);
      // A missing or empty string gives 0 seconds; otherwise TimeUtils.FormattedTimeToSeconds
      // converts it.
      minIdealTime = !string.IsNullOrEmpty(minIdealTimeString) ? Core.TimeUtils.FormattedTimeToSeconds(minIdealTimeString) : 0;
      maxIdealTime = !string.IsNullOrEmpty(maxIdealTimeString) ? Core.TimeUtils.FormattedTimeToSeconds(maxIdealTimeString) : 0;

      List<KeyValuePair<OrderType, float>> systemList = new List<KeyValuePair<OrderType, float>>();

      // Systems are read as system1, system2 and so on, with their weights under systemweight1,
      // systemweight2. The scan stops at the first missing or empty key, so a gap ends the list:
      // system1 and system3 without system2 yield only system1.
      int currentSystemIndex = 1;
      string currentSystemString = localData.Opt(string.Format(SYSTEM_FORMAT_PATH, currentSystemIndex), (string)null);
      while (!string.IsNullOrEmpty(currentSystemString))
      {
        // An unknown value is logged and skipped, but the index still advances, so later valid
        // entries are kept.
        if (!Core.EnumUtils.IsValidEnumValue<OrderType>(currentSystemString))
        {
          logger.Error("Could not parse '{0}' as a valid OrderType! Skipping!", currentSystemString);
          currentSystemIndex++;
          currentSystemString = localData.Opt(string.Format(SYSTEM_FORMAT_PATH, currentSystemIndex), (string)null);
          continue;
        }

        // A missing weight defaults to 0.
        systemList.Add(new KeyValuePair<OrderType, float>(Core.EnumUtils.Parse<OrderType>(currentSystemString, false), localData.Opt(string.Format(SYSTEM_WEIGHT_FORMAT_PATH, currentSystemIndex), 0.0f)));
        currentSystemIndex++;
        currentSystemString = localData.Opt(string.Format(SYSTEM_FORMAT_PATH, currentSystemIndex), (string)null);
      }

      // Each parsed pair becomes a system request, in config order.
      systems = systemList.Select(x => new ShindigOrderSystemRequestDef(x.Key, x.Value)).ToArray();
    }
  }

  [Serializable]
  public class ShindigOrderSystemRequestDef
  {
    const string DIFFICULTY_PATH = "difficulty";
    const string MIN_PATH = "min";

    [SerializeField] OrderType system;
    public OrderType System { get { return system; } }

    [SerializeField] float systemWeight;
    public float SystemWeight { get { return systemWeight; } }

    public ShindigOrderSystemRequestDef(OrderType system, float systemWeight)
    {
      this.system = system;
      this.systemWeight = systemWeight;
    }
  }
}
