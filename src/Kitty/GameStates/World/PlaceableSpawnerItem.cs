using System;
using Core;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using Kitty.Timing;

namespace Kitty.GameStates.World
{
	/// <summary>
	/// One slot of a placeable spawner. It waits (the spawner def's spawn delay, then its respawn delay) with a world
	/// timer; when the wait is up it raises SpawnTimeUpEvent and the spawner decides whether to spawn. A spawned
	/// placeable stays for the def's time to live (SpawnItemTTLTimeUpEvent) unless the player clears it first
	/// (SpawnItemCollectedEvent, after which the slot waits to respawn). Its model keeps the placeable, the marker
	/// and the timer, so a slot goes on where it was when the world loads again.
	/// </summary>
	public class PlaceableSpawnerItem : IEventHandler
	{
		public const string DEBRIS_CLEARED_EVENT = "DEBRIS_CLEARED_EVENT";

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PlaceableSpawnerItem>();

		private readonly PlaceableSpawnerModel.SpawnItemModel spawnerItemModel;
		private ITimer timer;

		public event Action<PlaceableSpawnerItem> SpawnTimeUpEvent;
		public event Action<PlaceableSpawnerItem> SpawnItemTTLTimeUpEvent;
		public event Action<PlaceableSpawnerItem> SpawnItemCollectedEvent;

		public PlaceableSpawnerItem(PlaceableSpawnerModel.SpawnItemModel spawnerItemModel)
		{
			this.spawnerItemModel = spawnerItemModel;
		}

		public PlaceableSpawnerModel.SpawnItemModel SpawnerItemModel
		{
			get { return spawnerItemModel; }
		}

		private PlaceableSpawnerDef SpawnerDef
		{
			get { return spawnerItemModel.SpawnerModel.SpawnerDef; }
		}

		private bool HasPlaceable
		{
			get { return !string.IsNullOrEmpty(spawnerItemModel.PlaceableId); }
		}

		/// <summary>
		/// Picks up the slot's timer where the model left it, or starts the first wait.
		/// </summary>
		public void Init()
		{
			GlobalEventDispatcher.Subscribe(DEBRIS_CLEARED_EVENT, this);

			if (!string.IsNullOrEmpty(spawnerItemModel.TimerId))
			{
				timer = WorldTimerManager.StartTimer(spawnerItemModel.TimerId, false, HasPlaceable ? (Action<string>)OnTTLTimerComplete : OnSpawnTimerComplete);
				if (timer != null)
				{
					return;
				}

				spawnerItemModel.TimerId = null;
			}

			if (HasPlaceable)
			{
				StartTTLTimer();
			}
			else
			{
				StartTimer(SpawnerDef.SpawnDelay, OnSpawnTimerComplete);
			}
		}

		public void Dispose()
		{
			GlobalEventDispatcher.Unsubscribe(DEBRIS_CLEARED_EVENT, this);
			DetachTimer();
		}

		/// <summary>
		/// Waits the respawn delay before the slot may spawn again.
		/// </summary>
		public void StartRespawnTimer()
		{
			StartTimer(SpawnerDef.RespawnDelay, OnSpawnTimerComplete);
		}

		/// <summary>
		/// Gives the spawned placeable its time to live.
		/// </summary>
		public void StartTTLTimer()
		{
			StartTimer(SpawnerDef.TTL, OnTTLTimerComplete);
		}

		/// <summary>
		/// Stops and deletes the slot's timer.
		/// </summary>
		public void DestroyTimer()
		{
			DetachTimer();
			if (!string.IsNullOrEmpty(spawnerItemModel.TimerId))
			{
				WorldTimerManager.DestroyTimer(spawnerItemModel.TimerId);
				spawnerItemModel.TimerId = null;
			}
		}

		public void SetPlaceableId(string placeableId)
		{
			spawnerItemModel.PlaceableId = placeableId;
		}

		public void SetMarkerId(string markerId)
		{
			spawnerItemModel.MarkerId = markerId;
		}

		public void HandleEvent(string eventType, object eventData)
		{
			if (eventType != DEBRIS_CLEARED_EVENT || !HasPlaceable)
			{
				return;
			}

			BaseBuilding building = eventData as BaseBuilding;
			if (building == null || building.Placeable == null || building.Placeable.Id != spawnerItemModel.PlaceableId)
			{
				return;
			}

			DestroyTimer();
			SetPlaceableId(null);
			SetMarkerId(null);

			if (SpawnItemCollectedEvent != null)
			{
				SpawnItemCollectedEvent(this);
			}

			StartRespawnTimer();
		}

		private void StartTimer(int seconds, Action<string> onComplete)
		{
			DestroyTimer();
			timer = WorldTimerManager.CreateTimer(Math.Max(0, seconds) * 1000L, onComplete);
			if (timer != null)
			{
				spawnerItemModel.TimerId = timer.Id;
			}
			else
			{
				logger.Error("Spawner item '{0}' could not create its timer.", spawnerItemModel.Id);
			}
		}

		private void DetachTimer()
		{
			if (timer != null)
			{
				timer.Complete -= OnSpawnTimerComplete;
				timer.Complete -= OnTTLTimerComplete;
				timer = null;
			}
		}

		private void OnSpawnTimerComplete(string timerId)
		{
			DestroyTimer();
			if (SpawnTimeUpEvent != null)
			{
				SpawnTimeUpEvent(this);
			}
		}

		private void OnTTLTimerComplete(string timerId)
		{
			DestroyTimer();
			if (SpawnItemTTLTimeUpEvent != null)
			{
				SpawnItemTTLTimeUpEvent(this);
			}
		}
	}
}
