/*
 * Supplies server time by reading a timestamp from out-of-band responses. When the startup info
 * holds a non-empty http.url, the constructor registers with the OOB manager under the ts key.
 * Otherwise it sets the timestamp manager from device UTC time once. The first response that
 * carries a timestamp sets the time or the offset, and later responses are ignored. Dispose
 * unregisters from the manager.
 */
using System;
using Kitty.Managers;
using gs.data;

namespace Kitty.ServerTime
{
  public class ServerTimeProvider : gs.servertime.ServerTime, gs.oob.OOBSource, IDisposable, gs.di.PriorityService
  {
    private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ServerTimeProvider>();

    private const string OOB_TIMESTAMP_KEY = "ts";

    private gs.oob.OOBManager oob;

    private bool respondToOOB = true;

    public ServerTimeProvider(gs.oob.OOBManager oob, gs.environment.Environment env)
    {
      if (!string.IsNullOrEmpty(gs.data.Data.Opt<string>(env.StartupInfo, "http.url", (string)null))) // url is valid, get time from oob
      {
        logger.Info("Url is valid. Registering for oob.");
        this.oob = oob;
        oob.register(OOB_TIMESTAMP_KEY, this);
      }
        else
      {
        logger.Info("Url is invalid. Using device time.");
        ServerTimestampManager.Update(DateTime.UtcNow);
      }
    }

    public void Dispose() {
      UnregisterOOB();
    }

    public bool IsClockValid()
    {
      return true;
    }

    /// <summary>
    /// Returns null because nothing is sent in the request; only the response is read.
    /// </summary>
    public object oobBuildRequest()
    {
      return null;
    }

    public void oobProcessResponse(object response)
    {
      // ignore the response after the server update has been applied
      if (!respondToOOB)
      {
        return;
      }

      if (gs.data.Data.Has<long>(response, OOB_TIMESTAMP_KEY))
      {
        // When server time is turned off, device UTC time is used even though a timestamp arrived.
        if (!ServerTimestampManager.UseServerTime)
        {
          ServerTimestampManager.Update(DateTime.UtcNow);
        }
        else
        {
          ServerTimestampManager.CalculateOffsetFromDeviceTime(gs.data.Data.Get<long>(response, OOB_TIMESTAMP_KEY), true);
        }
        respondToOOB = false;
        logger.Info("Received oob response with timestamp.");
      }
      else
      {
        logger.Error("Received oob response without timestamp.");
      }
    }

    private void UnregisterOOB()
    {
      if (oob != null)
      {
        oob.unregister(OOB_TIMESTAMP_KEY);
        oob = null;
      }
    }
  }
}
