/*
 * AdContext describes an ad request: a type and placement id read from config, plus per-request
 * gems and missing item ids. AdAvailabilityTracker asks the ad manager about every context and
 * caches the answers in a dictionary keyed by context. It rebuilds that snapshot when constructed
 * and whenever the manager raises AdAvailabilityChanged, then raises Refreshed. Dispose
 * unsubscribes from the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace Kitty.Ads
{
	[Serializable]
	public struct AdContext
	{
		private const string AD_TYPE_PATH = "type";
		private const string PLACEMENT_ID_PATH = "placementid";
		
		[UnityEngine.SerializeField]
		private AdType type;

		[UnityEngine.SerializeField]
		private string placementId;

		public AdContext(IDictionary<string, object> config)
		{
			if (config != null)
			{
				// RewardedVideo is passed as the fallback type, the same type used when config is
				// null.
				type = Core.EnumUtils.StringToEnum(Data.Opt<string>(config, AD_TYPE_PATH), AdType.RewardedVideo);
				placementId = Data.Opt<string>(config, PLACEMENT_ID_PATH);
			}
			else
			{
				type = AdType.RewardedVideo;
				placementId = null;
			}
			
			// A struct constructor must assign every field, including auto-property backing
			// fields, before it returns.
			Gems = 0;
			MissingItemIds = null;
		}

		public AdType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}
		
		public string PlacementId
		{
			get
			{
				return placementId;
			}
			set
			{
				placementId = value;
			}
		}
		
		public int Gems { get; set; }

		public ICollection<string> MissingItemIds { get; set; }
	}
	
	public class AdAvailabilityTracker : IDisposable
	{
		/// <summary>
		/// Only these results count as disabled for AnyContextsEnabled. Any other result, including
		/// a temporarily unavailable ad, counts as enabled.
		/// </summary>
		private static readonly AdAvailableResult[] DISABLED_CONTEXT_REASONS = new[]
		{
			AdAvailableResult.InvalidPlacement,
			AdAvailableResult.PlacementDisabled
		};
		
		private readonly IAdManager adManager;
		private readonly ICollection<AdContext> contexts;

		/// <summary>
		/// The empty handler lets Refresh raise the event without a null check.
		/// </summary>
		public event EventHandler Refreshed = (sender, e) => {};

		public AdAvailabilityTracker(IAdManager adManager, ICollection<AdContext> contexts)
		{
			this.adManager = adManager;
			this.contexts = contexts;

			adManager.AdAvailabilityChanged += OnAdAvailabilityChanged;
			
			// Filling the snapshot here means ContextAvailabilities is never null after
			// construction. The first Refreshed reaches only the empty handler.
			Refresh();
		}

		/// <summary>
		/// Keys use struct field equality, so two contexts with identical fields collide and
		/// ToDictionary throws ArgumentException.
		/// </summary>
		public IDictionary<AdContext, AdAvailableResult> ContextAvailabilities { get; private set; }

		public IEnumerable<AdContext> AvailableContexts
		{
			get
			{
				// Lazy query: it reads whichever snapshot is current when it is enumerated.
				return from kvp in ContextAvailabilities
				       where kvp.Value == AdAvailableResult.Available
				       select kvp.Key;
			}
		}

		public bool AnyContextsEnabled
		{
			get
			{
				return ContextAvailabilities.Any(kvp => !DISABLED_CONTEXT_REASONS.Contains(kvp.Value));
			}
		}

		public void Dispose()
		{
			adManager.AdAvailabilityChanged -= OnAdAvailabilityChanged;
		}
		
		public void Refresh()
		{
			// Builds a new dictionary instead of mutating the old one, so earlier references keep
			// the old snapshot. IsAdAvailable is called once per context.
			ContextAvailabilities = contexts.ToDictionary(context => context, context => adManager.IsAdAvailable(context));
			Refreshed(this, EventArgs.Empty);
		}

		private void OnAdAvailabilityChanged(object sender, AdAvailabilityChangedEventArgs e)
		{
			// Any change refreshes every context, whatever type e reports.
			Refresh();
		}
	}
}
