using Kitty.Social.Requests;

namespace Kitty.Social.Clans
{
	/// <summary>
	/// Resolves a clan's display image, fetching the clan from the backend first when it is not
	/// held locally.
	/// </summary>
	public class ClanDisplayImageRequest : Core.AsyncTasks.AsyncTask, IDisplayImageRequest
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<ClanDisplayImageRequest>();
		
		private string clanId;
		private ClanProxy clanProxy;

		public ClanDisplayImageRequest(string clanId) : base(null)
		{
			this.clanId = clanId;
		}
		
		public UnityEngine.Texture RetrievedTexture { get; private set; }
		public gs.APIError ErrorResult { get; private set; }

		public override void StartTask()
		{
			clanProxy = ClientClanManager.GetClanProxy(clanId);
			if (clanProxy.Clan == null)
			{
				// Clan not available locally, fetch it from the backend first.
				clanProxy.OnUpdate += StartAssetRequest;
				// If this update fails, Error runs directly and ErrorResult stays null.
				ClientClanManager.UpdateClanProxy(clanId, Error);
			}
			else
			{
				// Clan exists locally, it's safe to just go straight to the asset request
				StartAssetRequest();
			}
		}

		private void StartAssetRequest()
		{
			// Unsubscribe first so a later proxy update does not start a second asset request;
			// removing an absent handler is a no-op on the direct path.
			clanProxy.OnUpdate -= StartAssetRequest;
			if (clanProxy.Clan != null)
			{
				TextureAssetRequest assetRequest = new TextureAssetRequest(clanProxy.Clan.displayImage);
				assetRequest.TaskCompleted += (_) =>
				{
					RetrievedTexture = assetRequest.RetrievedTexture;
					Complete();
				};
				assetRequest.TaskError += (_) =>
				{
					ErrorResult = assetRequest.ErrorResult;
					Error();
				};
				assetRequest.StartTask();
			}
			else
			{
				ErrorResult = new gs.APIError("No clan with id {0} found", clanId);
				Error();
			}
		}

		public override void StopTask()
		{
			// Currently there's no way to stop an UpdateClanProxy request
			logger.Warn("Stopping {0} will have no effect", this.ToString());
		}
	}
}
