using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Kitty.GameStates;
using Kitty.UI.Toaster;
using UnityEngine;

namespace Kitty.Managers
{
	/// <summary>
	/// Shows toasters (short notices over the HUD: new quest, achievement, daily quest, help received) one at a time, in
	/// the order asked for. A toaster's type is the asset id of its view; it is made when its turn comes, put on the
	/// overlay, shown, and destroyed when it has hidden again.
	/// </summary>
	public class ToasterManager
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ToasterManager>();

		private static ToasterManager instance;

		private readonly Queue<KeyValuePair<string, PropertyContainer>> pending = new Queue<KeyValuePair<string, PropertyContainer>>();
		private BaseToaster current;
		private bool initialized;

		public static ToasterManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ToasterManager();
				}
				return instance;
			}
		}

		public BaseToaster Current
		{
			get { return current; }
		}

		public int PendingCount
		{
			get { return pending.Count; }
		}

		public void Init()
		{
			initialized = true;
			TryShowNext();
		}

		public void Dispose()
		{
			initialized = false;
			pending.Clear();
			if (current != null)
			{
				BaseToaster toaster = current;
				current = null;
				toaster.OnToasterComplete = null;
				toaster.Dispose();
				Object.Destroy(toaster.gameObject);
			}
		}

		public void ShowToaster(string toasterType, PropertyContainer data)
		{
			pending.Enqueue(new KeyValuePair<string, PropertyContainer>(toasterType, data ?? new PropertyContainer()));
			TryShowNext();
		}

		private void TryShowNext()
		{
			if (!initialized || current != null)
			{
				return;
			}
			while (pending.Count > 0 && current == null)
			{
				KeyValuePair<string, PropertyContainer> next = pending.Dequeue();
				GameObject go;
				if (!AssetManager.Instance.TryInstantiate<GameObject>(next.Key, out go) || go == null)
				{
					logger.Error("Could not make the toaster '{0}'", next.Key);
					continue;
				}
				BaseToaster toaster = go.GetComponent<BaseToaster>();
				if (toaster == null)
				{
					logger.Error("The view '{0}' has no toaster", next.Key);
					Object.Destroy(go);
					continue;
				}
				current = toaster;
				toaster.transform.SetParent(KittyGameStateController.Instance.OverlayContainer, false);
				toaster.Init(next.Value);
				toaster.OnToasterComplete = OnToasterComplete;
				toaster.Show();
			}
		}

		private void OnToasterComplete(BaseToaster toaster)
		{
			if (toaster == current)
			{
				current = null;
			}
			toaster.Dispose();
			Object.Destroy(toaster.gameObject);
			TryShowNext();
		}
	}
}
