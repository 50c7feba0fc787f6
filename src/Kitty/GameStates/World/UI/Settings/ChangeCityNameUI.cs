using System;
using Core;
using Core.AssetManager;
using Crosstales.BWF.Manager;
using Kitty.Utils;
using UnityEngine;

namespace Kitty.GameStates.World.UI.Settings
{
	/// <summary>
	/// Asks the player for a city name: an input field starting with the current name, a confirm button that takes the
	/// name when its length is within the allowed range and it holds no bad word (otherwise the error label says why),
	/// and a cancel button (hidden when naming is mandatory). When it closes, ResultCityName holds the name chosen (the
	/// old name when cancelled) and onComplete is called.
	/// </summary>
	public class ChangeCityNameUI : MonoBehaviour
	{
		public const string ASSET_ID = "ChangeCityNameUI";

		[SerializeField] protected TMPro.TMP_InputField nameInput;
		[SerializeField] protected TMPro.TextMeshPro errorLabel;
		[SerializeField] protected UIButton confirmButton;
		[SerializeField] protected UIButton cancelButton;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ChangeCityNameUI>();

		private CityNameParams cityNameParams;
		private Action onComplete;

		public string ResultCityName { get; private set; }

		/// <summary>Loads the UI and puts an instance of it under the parent (null when the asset cannot be loaded).</summary>
		public static ChangeCityNameUI CreateInstance(Transform parent)
		{
			SyncAssetLoadResult result = AssetManager.Instance.LoadAssetSync(ASSET_ID);
			if (!result.Success)
			{
				logger.Error("Unable to load {0}", ASSET_ID);
				return null;
			}
			ChangeCityNameUI ui = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<ChangeCityNameUI>();
			ui.transform.SetParent(parent, false);
			return ui;
		}

		public void Show(CityNameParams cityNameParams, bool mandatory, Action onComplete = null)
		{
			this.cityNameParams = cityNameParams;
			this.onComplete = onComplete;
			ResultCityName = cityNameParams.CityName;

			if (nameInput != null)
			{
				if (cityNameParams.MaxCityNameLength > 0)
				{
					nameInput.characterLimit = cityNameParams.MaxCityNameLength;
				}
				nameInput.text = cityNameParams.CityName ?? string.Empty;
			}
			SetError(null);
			if (confirmButton != null)
			{
				EventDelegate.Set(confirmButton.onClick, OnConfirmClicked);
			}
			if (cancelButton != null)
			{
				cancelButton.gameObject.SetActive(!mandatory);
				EventDelegate.Set(cancelButton.onClick, OnCancelClicked);
			}
			gameObject.SetActive(true);
		}

		public void OnConfirmClicked()
		{
			string name = nameInput != null ? nameInput.text.Trim() : ResultCityName;
			if (string.IsNullOrEmpty(name) || name.Length < cityNameParams.MinCityNameLength)
			{
				SetError("city-name-too-short");
				return;
			}
			if (cityNameParams.MaxCityNameLength > 0 && name.Length > cityNameParams.MaxCityNameLength)
			{
				SetError("city-name-too-long");
				return;
			}
			if (BadWordManager.Contains(name))
			{
				SetError("city-name-invalid");
				return;
			}
			ResultCityName = name;
			Close();
		}

		public void OnCancelClicked()
		{
			ResultCityName = cityNameParams.CityName;
			Close();
		}

		public virtual void Dispose()
		{
			onComplete = null;
			if (confirmButton != null)
			{
				confirmButton.onClick.Clear();
			}
			if (cancelButton != null)
			{
				cancelButton.onClick.Clear();
			}
		}

		protected virtual void Close()
		{
			gameObject.SetActive(false);
			Action callback = onComplete;
			onComplete = null;
			if (callback != null)
			{
				callback();
			}
		}

		private void SetError(string locId)
		{
			if (errorLabel != null)
			{
				errorLabel.gameObject.SetActive(locId != null);
				errorLabel.text = locId != null ? LocalizationUtils.Get(locId) : string.Empty;
			}
		}
	}
}
