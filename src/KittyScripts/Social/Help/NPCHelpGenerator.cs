/*
 * Keeps one pending help request per NPC friend in the saved state under "npcHelp", keyed by NPC
 * user id. The constructor loads that entry or, when it is absent or expired, builds a new one
 * with NPCHelpData.Create. Create generates mock train data for every train and one request for a
 * random car of a random train. IsExpired and IsCompleted read the stored entry, and
 * CompleteRequest marks it done with the client identity. OverrideHelpData replaces the entry with
 * a non-expiring request for a chosen good and quantity.
 */
using gs.data;
using Kitty.DataModel;
using Kitty.DataModel.Social;
using Kitty.Managers;
using Kitty.Social.Help;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Kitty.Social.Help
{
	public class NPCHelpGenerator
	{
		/// <summary>
		/// Wraps the help dictionary; each property reads or writes its key on Data directly, so
		/// changes go straight into whatever object Data refers to.
		/// </summary>
		public class NPCHelpData
		{
			private const string EXPIRATION_PATH = "expirationTime";

			private const string TRAIN_DATA_PATH = "trainData";

			private const string REQUEST_DATA_PATH = "requestData";

			public object Data { get; private set; }

			public long ExpirationTime
			{
				get
				{
					return gs.data.Data.Get<long>(Data, "expirationTime");
				}
				set
				{
					gs.data.Data.Set(Data, "expirationTime", value);
				}
			}

			public Dictionary<string, object> TrainData
			{
				get
				{
					return Core.GSUtils.GetTypedDictionary<object>(Data, "trainData");
				}
				set
				{
					Core.GSUtils.SetTypedDictionary<object>(Data, "trainData", value);
				}
			}

			public List<object> RequestData
			{
				get
				{
					return Core.GSUtils.GetTypedList<object>(Data, "requestData");
				}
				set
				{
					Core.GSUtils.SetTypedList<object>(Data, "requestData", value);
				}
			}

			public NPCHelpData(object data)
			{
				this.Data = data;
			}

			public static NPCHelpData Create(NPCFriendDef friendDef)
			{
				// Expiration is the current timestamp plus the friend's cooldown; for example, now
				// 1000 and a 3600 s cooldown gives 4600.
				NPCHelpData nPCHelpData = new NPCHelpData(new Dictionary<string, object>
				{
					{
						"expirationTime",
						ServerTimestampManager.NowTimestamp + friendDef.HelpCooldown.TotalSeconds
					},
					{
						"trainData",
						null
					},
					{
						"requestData",
						null
					}
				});
				IEnumerable<string> keys = UntimedOrdersManager.GetTrainDefs().Keys;
				// Random.Range with ints excludes the upper bound, so with three trains the index
				// is 0, 1 or 2.
				string text = keys.ElementAt(Random.Range(0, keys.Count()));
				TrainModel.TrainCarModel trainCarModel = null;
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (string item in keys)
				{
					// Every train is given the same dictionary, which then becomes TrainData; only
					// the chosen train also supplies the target car.
					TrainModel trainModel = UntimedOrdersManager.CreateMockTrainData(item, dictionary, friendDef.Level);
					if (item == text)
					{
						trainCarModel = trainModel.TrainCarModels.ElementAt(Random.Range(0, trainModel.TrainCarModels.Count));
					}
				}
				nPCHelpData.TrainData = dictionary;
				// A request is built only when a car was picked; otherwise requestData stays null.
				if (trainCarModel != null)
				{
					nPCHelpData.BuildRequestData(friendDef, text, trainCarModel);
				}
				return nPCHelpData;
			}

			public void BuildRequestData(NPCFriendDef friendDef, string trainId, TrainModel.TrainCarModel targetCar)
			{
				Dictionary<string, object> dictionary = SocialHelpManager.BuildRequestData(friendDef.Level, "untimed-order", trainId, targetCar.IndexOrderInParentTrain, targetCar.RequiredGoodId, targetCar.RequiredGoodCount, targetCar.XpReward, targetCar.CoinReward);
				// The request is a single-entry list, and both createdBy and id hold the NPC's
				// user id.
				dictionary.Add("createdBy", friendDef.UserId);
				dictionary.Add("id", friendDef.UserId);
				dictionary.Add("createdAt", ServerTimestampManager.NowTimestamp);
				List<object> list = new List<object>();
				list.Add(dictionary);
				this.RequestData = list;
			}
		}

		private const string NPC_HELP_PATH = "npcHelp";

		private const string EXPIRATION_PATH = "expirationTime";

		private const string TRAIN_DATA_PATH = "trainData";

		private NPCFriendDef friendDef;

		private NPCHelpData helpData;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<NPCHelpGenerator>();

		public List<object> RequestData
		{
			get
			{
				return helpData.RequestData;
			}
		}

		public Dictionary<string, object> OrderData
		{
			get
			{
				return new Dictionary<string, object>
				{
					{
						"trains",
						helpData.TrainData
					}
				};
			}
		}

		public bool IsExpired
		{
			get
			{
				// An expiration of -1 marks a request that never expires, as set by
				// OverrideHelpData.
				if (helpData.ExpirationTime != -1)
				{
					return ServerTimestampManager.ServerTimestamp >= helpData.ExpirationTime;
				}
				return false;
			}
		}

		public bool IsCompleted
		{
			get
			{
				List<object> requestData = helpData.RequestData;
				// Exactly one request is expected, and the presence of a completedBy key means the
				// player has finished it.
				if (requestData.Count == 1)
				{
					return gs.data.Data.Has(requestData[0], "completedBy");
				}
				logger.Error("Request data is malformed");
				return false;
			}
		}

		public NPCHelpGenerator(string npcUserId)
		{
			friendDef = NPCFriendDef.GetDef(npcUserId);
			if (friendDef == null)
			{
				logger.Error("{0} does not have a friend def", npcUserId);
			}

			// Creates the npcHelp container on first use so the lookup below always finds a
			// dictionary.
			if (!gs.data.Data.Has(KittyDataManager.State, "npcHelp"))
			{
				gs.data.Data.Set(KittyDataManager.State, "npcHelp", new Dictionary<string, object>());
			}
			Dictionary<string, object> dictionary = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.State, "npcHelp");
			if (gs.data.Data.Has(dictionary, npcUserId))
			{
				helpData = new NPCHelpData(gs.data.Data.Get<object>(dictionary, npcUserId));
				// A stored but expired entry is replaced and written back; an unexpired one is
				// kept as is.
				if (IsExpired)
				{
					helpData = NPCHelpData.Create(friendDef);
					gs.data.Data.Set(dictionary, npcUserId, helpData.Data);
				}
				return;
			}
			helpData = NPCHelpData.Create(friendDef);
			gs.data.Data.Set(dictionary, npcUserId, helpData.Data);
		}

		public void OverrideHelpData(string goodId, int quantity)
		{
			helpData = NPCHelpData.Create(friendDef);
			helpData.ExpirationTime = -1L;
			Dictionary<string, object> trainData = helpData.TrainData;
			string text = "train_1";
			// Rebuilds train_1 from the generated train data and changes its first car's good and
			// count before building the request from it, then stores the result under the NPC's
			// id.
			TrainModel trainModel = new TrainModel(text, (IDictionary<string, object>)trainData[text]);
			trainModel.TrainCarModels[0].RequiredGoodId = goodId;
			trainModel.TrainCarModels[0].RequiredGoodCount = quantity;
			helpData.BuildRequestData(friendDef, text, trainModel.TrainCarModels[0]);
			Dictionary<string, object> dictionary = gs.data.Data.Get<Dictionary<string, object>>(KittyDataManager.State, "npcHelp");
			gs.data.Data.Set(dictionary, friendDef.UserId, helpData.Data);
		}

		public void CompleteRequest()
		{
			List<object> requestData = helpData.RequestData;
			if (requestData.Count == 1)
			{
				gs.data.Data.Set(requestData[0], "completedBy", ServerIdentityManager.ClientIdentity);
				// Writing the list back through the setter stores the updated request in the help
				// data.
				helpData.RequestData = requestData;
			}
			else
			{
				logger.Error("Request data is malformed");
			}
		}
	}
}
