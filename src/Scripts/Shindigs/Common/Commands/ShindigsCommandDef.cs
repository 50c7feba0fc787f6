/*
 * Maps a shindig category to a command set and tracks which scripted command phases have run. The
 * model registers the command set under its category when it is built. TryRunPhase then chooses
 * the intro, goals-completed or outro phase from the shindig's current phase and prize state, and
 * runs it through the global commands service. A phase is recorded as complete in the persisted
 * ccp list only when its command set reports success.
 */
using Kitty.DataModel;
using System.Collections.Generic;
using UnityEngine;

namespace Kitty.Shindigs.Common.Commands
{
  [System.Serializable]
  public class ShindigsCommandDef
  {
    [Tooltip("The category to map this command set to.")]
    [SerializeField] string category;
    public string Category { get { return category; } }

    [Tooltip("The CommandSetScriptableObject to use for this shindig.")]
    [SerializeField] CommandSetScriptableObject commandSO;
    public CommandSetScriptableObject CommandSO { get { return commandSO; } }
  }

  public class ShindigsCommandModel : BaseModel, System.IDisposable
  {
    const string COMPLETED_COMMAND_PHASES_KEY = "ccp";

    /// <summary>
    /// Loaded from state under ccp and written back there as a list of phase strings.
    /// </summary>
    List<object> completedCommandPhases;

    HashSet<string> activeCommandPhases = new HashSet<string>();

    string commandCategory;

    public ShindigsCommandModel(IDictionary<string, object> state, ShindigsCommandDef commandDef)
    {
      commandCategory = commandDef.Category;
      stateData = state ?? gs.data.Data.Obj();
      if (!TryGetStateProperty(COMPLETED_COMMAND_PHASES_KEY, out completedCommandPhases))
      {
        completedCommandPhases = new List<object>();
      }

      Services.KittyServices.GlobalCommands.RegisterCommandSet(commandCategory, commandDef.CommandSO);
    }

    public bool TryRunPhase(ShindigDateRange.Phase phase, bool hasCollectedAllPrizes)
    {
      // The checks run in this order, so at most one phase starts per call. For example, during
      // Active with all prizes collected and the intro not yet done, the intro runs first and
      // goals-completed waits for a later call.
      if (!IsCommandPhaseComplete(CommandPhases.Intro) && phase == ShindigDateRange.Phase.Active)
      {
        return RunPhase(CommandPhases.Intro);
      }

      if (hasCollectedAllPrizes && !IsCommandPhaseComplete(CommandPhases.GoalsCompleted))
      {
        if (phase == ShindigDateRange.Phase.Active || phase == ShindigDateRange.Phase.Completing)
        {
          return RunPhase(CommandPhases.GoalsCompleted);
        }
      }

      if (!IsCommandPhaseComplete(CommandPhases.Outro) && phase == ShindigDateRange.Phase.Completing)
      {
        return RunPhase(CommandPhases.Outro);
      }

      return false;
    }

    bool RunPhase(string phase)
    {
      // Prevent commands from starting while they're already active
      if (activeCommandPhases.Contains(phase))
      {
        return false;
      }
      else
      {
        // On failure the phase is only removed from the active set, so a later TryRunPhase tries
        // it again.
        System.Action<bool> onCommandSetComplete = (result) =>
        {
          if (result)
          {
            MarkCommandPhaseComplete(phase);
          }
          activeCommandPhases.Remove(phase);
        };

        if (Services.KittyServices.GlobalCommands.RunCommandSet(commandCategory, phase, onCommandSetComplete))
        {
          activeCommandPhases.Add(phase);
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    public void MarkCommandPhaseComplete(string phase)
    {
      // Duplicates are ignored, so the persisted list holds each phase only once.
      if (completedCommandPhases.Contains(phase))
      {
        return;
      }

      completedCommandPhases.Add(phase);
      SetStateProperty(COMPLETED_COMMAND_PHASES_KEY, completedCommandPhases);
    }

    public bool IsCommandPhaseComplete(string phase)
    {
      return completedCommandPhases.Contains(phase);
    }

    public void Dispose()
    {
    }

    private static class CommandPhases
    {
      public static string Intro = "intro";
      public static string GoalsCompleted = "goalscompleted";
      public static string Outro = "outro";
    }
  }
}
