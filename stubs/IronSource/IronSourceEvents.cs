// Stand-in for the ironSource SDK's IronSourceEvents: the SDK's static events, raised one per frame by a hidden object's Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceEvents : MonoBehaviour
{
    private static readonly Queue<Action> pending = new Queue<Action>();
    private static IronSourceEvents instance;

    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;

    internal static void Queue(Action raise)
    {
        EnsureInstance();
        pending.Enqueue(raise);
    }

    internal static void Queue<T>(Action<T> raise, T arg)
    {
        Queue(() => raise(arg));
    }

    private static void EnsureInstance()
    {
        if (instance != null)
        {
            return;
        }
        instance = FindObjectOfType<IronSourceEvents>();
        if (instance == null)
        {
            var host = new GameObject("IronSourceEvents");
            DontDestroyOnLoad(host);
            instance = host.AddComponent<IronSourceEvents>();
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            pending.Clear();
        }
    }

    /// <summary>Raises the next pending SDK event: one per frame, as the native SDK's messages arrive.</summary>
    private void Update()
    {
        if (instance != this || pending.Count == 0)
        {
            return;
        }
        pending.Dequeue()();
    }

    internal static void RaiseRewardedVideoAvailabilityChanged(bool available) { onRewardedVideoAvailabilityChangedEvent?.Invoke(available); }
    internal static void RaiseRewardedVideoAdOpened() { onRewardedVideoAdOpenedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdStarted() { onRewardedVideoAdStartedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdEnded() { onRewardedVideoAdEndedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdRewarded(IronSourcePlacement placement) { onRewardedVideoAdRewardedEvent?.Invoke(placement); }
    internal static void RaiseRewardedVideoAdClosed() { onRewardedVideoAdClosedEvent?.Invoke(); }
    internal static void RaiseRewardedVideoAdShowFailed(IronSourceError error) { onRewardedVideoAdShowFailedEvent?.Invoke(error); }
    internal static void RaiseOfferwallAvailable(bool available) { onOfferwallAvailableEvent?.Invoke(available); }
    internal static void RaiseOfferwallOpened() { onOfferwallOpenedEvent?.Invoke(); }
    internal static void RaiseOfferwallClosed() { onOfferwallClosedEvent?.Invoke(); }
    internal static void RaiseOfferwallShowFailed(IronSourceError error) { onOfferwallShowFailedEvent?.Invoke(error); }
}
