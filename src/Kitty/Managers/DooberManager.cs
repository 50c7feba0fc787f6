using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Doobers;
using Kitty.GameStates.WorldViewer.UI;
using UnityEngine;

namespace Kitty.Managers
{
	/// <summary>
	/// Makes the doobers: the reward icons that pop out of the world and fly to the HUD (or another receiver) before
	/// the reward they stand for is applied. Doobers live under DooberParent, a layer of the UI root, and come from a
	/// pool of the "Doober" asset. A tweening doober starts at a point of UI space, flies to its destination (its
	/// receiver's, by default the HUD element of its item) and, on arrival, applies its context, makes the receiver
	/// react and calls back. World positions are brought to UI space with WorldSpaceToUISpace.
	/// </summary>
	public class DooberManager : MonoBehaviour
	{
		public const string DOOBER_ASSET_ID = "Doober";
		public const string DOOBER_PARENT_NAME = "Doobers";
		public const string XP_ITEM_ID = "xp";
		public const string SOFT_CURRENCY_ITEM_ID = "soft";
		public const string ITEM_ID_KEY = "itemid";
		public const string ITEM_QUANTITY_KEY = "itemquantity";
		public const int INITIAL_POOL_SIZE = 4;

		/// <summary>
		/// How far (in UI units) RandomizeUIStartPoint may move a start point.
		/// </summary>
		public const float UI_START_POINT_RADIUS = 0.05f;

		private static DooberManager instance;
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DooberManager>();

		private Transform dooberParent;
		private DooberPool pool;
		private AssetLoadProxy dooberLoadProxy;

		public static DooberManager Instance
		{
			get
			{
				if (instance == null)
				{
					Transform uiRoot = KittyGameStateController.Instance != null ? KittyGameStateController.Instance.UIRootTransform : null;
					GameObject managerObject = new GameObject(DOOBER_PARENT_NAME);
					if (uiRoot != null)
					{
						managerObject.transform.SetParent(uiRoot, false);
						managerObject.layer = uiRoot.gameObject.layer;
					}
					instance = managerObject.AddComponent<DooberManager>();
				}
				return instance;
			}
		}

		/// <summary>
		/// The transform the doobers fly in.
		/// </summary>
		public Transform DooberParent
		{
			get
			{
				if (dooberParent == null)
				{
					dooberParent = transform;
				}
				return dooberParent;
			}
		}

		/// <summary>
		/// A doober showing the data's item (ITEM_ID_KEY, ITEM_QUANTITY_KEY...), at rest under DooberParent; target is
		/// what it stands for. Null when the doober asset cannot be loaded.
		/// </summary>
		public Doober CreateDoober(IDictionary<string, object> data, object target, int depth = -1)
		{
			DooberPool dooberPool = Pool;
			if (dooberPool == null)
			{
				return null;
			}

			Doober doober = dooberPool.Retrieve();
			doober.transform.SetParent(DooberParent, false);
			doober.transform.localScale = Vector3.one;
			doober.transform.localRotation = Quaternion.identity;
			doober.Init(data, target, depth);
			return doober;
		}

		/// <summary>
		/// A doober flying from p.StartPosUIWorldSpace to p.Destination (its receiver's destination); on arrival the
		/// context is applied, the receiver reacts and p.OnComplete is called.
		/// </summary>
		public Doober AddTweeningDoober(DooberParams p)
		{
			Doober doober = CreateDoober(p.Data ?? new Dictionary<string, object>(), p.Context, p.Depth);
			if (doober == null)
			{
				ApplyWithoutDoober(p);
				return null;
			}

			if (!string.IsNullOrEmpty(p.Icon))
			{
				doober.SetIcon(p.Icon);
			}

			if (p.IconScale > 0f)
			{
				doober.SetIconScale(new Vector3(p.IconScale, p.IconScale, p.IconScale));
			}

			doober.BonusType = p.BonusType;
			doober.transform.position = p.StartPosUIWorldSpace;

			IDooberReceiver receiver = p.Receiver;
			if (receiver != null)
			{
				receiver.PrepareToReceiveDoober();
			}

			IContext context = p.Context;
			System.Action<Doober> onComplete = p.OnComplete;
			doober.TweenCompleteCallback += arrived =>
			{
				if (context != null)
				{
					context.Apply();
				}

				if (receiver != null)
				{
					receiver.PlayHitReact();
				}

				if (onComplete != null)
				{
					onComplete(arrived);
				}
			};

			Transform destination = p.Destination;
			if (destination != null)
			{
				doober.TweenPosition(DooberParent.InverseTransformPoint(destination.position), true);
			}
			else
			{
				doober.TweenPosition(doober.transform.localPosition, true);
			}

			return doober;
		}

		/// <summary>
		/// A doober of experience flying to the HUD's experience bar (or p's receiver).
		/// </summary>
		public Doober AddXPDoober(DooberParams p)
		{
			return AddTweeningDoober(WithReceiver(p, XP_ITEM_ID));
		}

		/// <summary>
		/// A doober of coins flying to the HUD's coins (or p's receiver).
		/// </summary>
		public Doober AddSoftCurrencyDoober(DooberParams p)
		{
			return AddTweeningDoober(WithReceiver(p, SOFT_CURRENCY_ITEM_ID));
		}

		/// <summary>
		/// A doober of goods flying to their storage's HUD element (or p's receiver); the good is p.Data's ITEM_ID_KEY.
		/// </summary>
		public Doober AddGoodsDoober(DooberParams p)
		{
			string itemId = null;
			object value;
			if (p.Data != null && p.Data.TryGetValue(ITEM_ID_KEY, out value))
			{
				itemId = value as string;
			}

			return AddTweeningDoober(WithReceiver(p, itemId));
		}

		/// <summary>
		/// The point of UI space over a point of the world, as the active world camera shows it.
		/// </summary>
		public static Vector3 WorldSpaceToUISpace(Vector3 worldPosition)
		{
			Camera worldCamera = CameraManager.ActiveCamera != null ? CameraManager.ActiveCamera.Camera : null;
			Camera uiCamera = UICamera.mainCamera;
			if (worldCamera == null || uiCamera == null)
			{
				return worldPosition;
			}

			Vector3 screenPosition = worldCamera.WorldToScreenPoint(worldPosition);
			Vector3 uiPosition = uiCamera.ScreenToWorldPoint(screenPosition);
			uiPosition.z = 0f;
			return uiPosition;
		}

		/// <summary>
		/// The point moved a little in a random direction, so that doobers from one spot do not stack.
		/// </summary>
		public static Vector3 RandomizeUIStartPoint(Vector3 uiPosition)
		{
			Vector2 offset = Random.insideUnitCircle * UI_START_POINT_RADIUS;
			return new Vector3(uiPosition.x + offset.x, uiPosition.y + offset.y, uiPosition.z);
		}

		private static DooberParams WithReceiver(DooberParams p, string itemId)
		{
			if (p.Receiver == null && p.Destination == null && !string.IsNullOrEmpty(itemId))
			{
				p.Receiver = LootManager.GetLootDooberReceiver(itemId);
			}

			return p;
		}

		private static void ApplyWithoutDoober(DooberParams p)
		{
			if (p.Context != null)
			{
				p.Context.Apply();
			}

			if (p.OnComplete != null)
			{
				p.OnComplete(null);
			}
		}

		private DooberPool Pool
		{
			get
			{
				if (pool != null)
				{
					return pool;
				}

				SyncAssetLoadResult result = AssetManager.Instance.LoadAssetSync(DOOBER_ASSET_ID);
				if (!result.Success)
				{
					logger.Error("The doober asset '{0}' could not be loaded.", DOOBER_ASSET_ID);
					return null;
				}

				dooberLoadProxy = result.AssetLoadProxy;
				GameObject prefabObject = AssetManager.Instance.Get<GameObject>(DOOBER_ASSET_ID);
				Doober prefab = prefabObject != null ? prefabObject.GetComponent<Doober>() : null;
				if (prefab == null)
				{
					logger.Error("The doober asset '{0}' has no Doober.", DOOBER_ASSET_ID);
					return null;
				}

				pool = new DooberPool(prefab, DooberParent, INITIAL_POOL_SIZE);
				return pool;
			}
		}

		private void OnDestroy()
		{
			if (pool != null)
			{
				pool.Dispose();
				pool = null;
			}

			if (dooberLoadProxy != null && AssetManager.Instance != null)
			{
				AssetManager.Instance.UnloadAssets(dooberLoadProxy.LoadId);
				dooberLoadProxy = null;
			}

			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
