// Stand-in for the ironSource ads SDK's IronSource agent: once initialised a rewarded video is always available and plays a blank
// video that ends at once; the offerwall opens and closes at once with no credits. Events arrive on later frames via IronSourceEvents.
using System.Collections.Generic;
using UnityEngine;

public class IronSource
{
    /// <summary>The error ironSource gives when there is no ad to show.</summary>
    public const int ERROR_NO_ADS_TO_SHOW = 509;

    private static IronSource agent;

    private bool initialized;
    private string appKey;
    private string userId;

    public static IronSource Agent
    {
        get { return agent ?? (agent = new IronSource()); }
    }

    public bool IsInitialized { get { return initialized; } }
    public string AppKey { get { return appKey; } }
    public string UserId { get { return userId; } }

    public void init(string appKey)
    {
        init(appKey, IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.OFFERWALL);
    }

    public void init(string appKey, params string[] adUnits)
    {
        if (initialized)
        {
            return;
        }
        this.appKey = appKey;
        initialized = true;
        Debug.Log("IronSource: initialised with app key " + appKey + " (stand-in: blank ads)");
        var units = new List<string>(adUnits ?? new string[0]);
        if (units.Contains(IronSourceAdUnits.REWARDED_VIDEO))
        {
            IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAvailabilityChanged, true);
        }
        if (units.Contains(IronSourceAdUnits.OFFERWALL))
        {
            IronSourceEvents.Queue(IronSourceEvents.RaiseOfferwallAvailable, true);
        }
    }

    public void validateIntegration()
    {
        Debug.Log("IronSource: integration check - stand-in SDK, no ad networks.");
    }

    public void setUserId(string userId)
    {
        this.userId = userId;
    }

    /// <summary>
    /// Ignored in this stub, while the real agent passes the pause state on to the native SDK.
    /// </summary>
    public void onApplicationPause(bool isPaused)
    {
    }

    /// <summary>
    /// Ignored in this stub, like setAdaptersDebug below, while the real SDK uses these switches to
    /// watch network state and to log adapter debug output.
    /// </summary>
    public void shouldTrackNetworkState(bool track)
    {
    }

    public void setAdaptersDebug(bool enabled)
    {
    }

    // ---- rewarded video

    public bool isRewardedVideoAvailable()
    {
        return initialized;
    }

    /// <summary>
    /// Always false in this stub, so no placement is ever capped, while the real SDK applies the
    /// capping set for the placement.
    /// </summary>
    public bool isRewardedVideoPlacementCapped(string placementName)
    {
        return false;
    }

    public IronSourcePlacement getPlacementInfo(string placementName)
    {
        // The reward name is empty and the amount 0 in this stub, while the real SDK returns the
        // reward configured for the placement.
        return initialized ? new IronSourcePlacement(placementName ?? "DefaultRewardedVideo", string.Empty, 0) : null;
    }

    public void showRewardedVideo()
    {
        showRewardedVideo(null);
    }

    /// <summary>Plays the blank video: opened, started, ended, rewarded (with the placement) and closed, one per frame.</summary>
    public void showRewardedVideo(string placementName)
    {
        if (!isRewardedVideoAvailable())
        {
            IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdShowFailed, new IronSourceError(ERROR_NO_ADS_TO_SHOW, "Show Fail - No ads to show"));
            return;
        }
        IronSourcePlacement placement = getPlacementInfo(placementName);
        IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdOpened);
        IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdStarted);
        IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdEnded);
        IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdRewarded, placement);
        IronSourceEvents.Queue(IronSourceEvents.RaiseRewardedVideoAdClosed);
    }

    // ---- offerwall

    public bool isOfferwallAvailable()
    {
        return initialized;
    }

    public void showOfferwall()
    {
        showOfferwall(null);
    }

    /// <summary>The offerwall opens and is closed at once, with nothing completed.</summary>
    public void showOfferwall(string placementName)
    {
        if (!isOfferwallAvailable())
        {
            IronSourceEvents.Queue(IronSourceEvents.RaiseOfferwallShowFailed, new IronSourceError(ERROR_NO_ADS_TO_SHOW, "Show Fail - No ads to show"));
            return;
        }
        IronSourceEvents.Queue(IronSourceEvents.RaiseOfferwallOpened);
        IronSourceEvents.Queue(IronSourceEvents.RaiseOfferwallClosed);
    }

    /// <summary>No offers were completed, so there are no credits and no credit event.</summary>
    public void getOfferwallCredits()
    {
    }
}

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string OFFERWALL = "offerwall";
    public const string BANNER = "banner";
}

public class IronSourceError
{
    private readonly int code;
    private readonly string description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        code = errorCode;
        description = errorDescription;
    }

    public int getErrorCode()
    {
        return code;
    }

    public int getCode()
    {
        return code;
    }

    public string getDescription()
    {
        return description;
    }

    public override string ToString()
    {
        return code + " : " + description;
    }
}

public class IronSourcePlacement
{
    private readonly string placementName;
    private readonly string rewardName;
    private readonly int rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        this.placementName = placementName;
        this.rewardName = rewardName;
        this.rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return placementName;
    }

    public string getRewardName()
    {
        return rewardName;
    }

    public int getRewardAmount()
    {
        return rewardAmount;
    }

    public override string ToString()
    {
        return placementName + " : " + rewardName + " : " + rewardAmount;
    }
}
