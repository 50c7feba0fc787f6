/*
 * Handles the spawner-id entry in the command data. If it is present, the command tells
 * PlaceableSpawnerManager to destroy that spawner. If it is missing or empty, the command logs an
 * error and completes. A normal run and AutoRun both go through Start, which completes as soon as
 * the destroy call returns.
 */
using Kitty.Managers;

namespace Kitty.Command
{
  public class DestroyPlaceableSpawnerCommand : BaseCommand
  {
    private const string SPAWNER_ID = "spawner-id";

    public DestroyPlaceableSpawnerCommand() : base()
    {

    }

    public override void Start()
    {
      DestroyPlaceableSpawnerImmediately();
      Complete();
    }

    private void DestroyPlaceableSpawnerImmediately()
    {
      string spawnerId = gs.data.Data.Opt(data, SPAWNER_ID, (string)null);

      if (string.IsNullOrEmpty(spawnerId)) {
        logger.Error("Missing spawner id");
        Complete();
        return;
      }

      PlaceableSpawnerManager.DestroySpawner(spawnerId);
    }

    public override void AutoRun()
    {
      Start();
    }

    /// <summary>
    /// During state-patrol autorun the spawner is destroyed and completeCallback is invoked
    /// directly with this command, instead of going through Complete.
    /// </summary>
    public override void AutoRunStatePatrol()
    {
      DestroyPlaceableSpawnerImmediately();

      completeCallback?.Invoke(this);
    }
  }
}
