/*
 * Fills three labels from the kitten's model and shows the menu at once; Dispose drops the kitten
 * reference.
 */
using System;
using Kitty.UI;
using UnityEngine;

namespace Kitty.GameStates.World.UI
{
	/// <summary>The tooltip telling about a kitten: its model's description title, subtitle and body. Init shows it.</summary>
	public class KittenDescriptionMenu : BaseMenu
	{
		public const string ASSET_ID = "KittenDescriptionToolTip";

		[Header("UI Variables")]
		[SerializeField] private TMPro.TextMeshPro titleLabel;
		[SerializeField] private TMPro.TextMeshPro subTitleLabel;
		[SerializeField] private TMPro.TextMeshPro bodyLabel;

		private Kitten kitten;

		public Kitten Kitten
		{
			get { return kitten; }
		}

		public void Init(Kitten kitten, Action onClosedCallback)
		{
			base.Init(onClosedCallback);
			this.kitten = kitten;
			// Without a kitten or a model, the labels keep whatever text they had, but the menu
			// still shows.
			if (kitten != null && kitten.KittenModel != null)
			{
				SetText(titleLabel, kitten.KittenModel.DescriptionMenuTitle);
				SetText(subTitleLabel, kitten.KittenModel.DescriptionMenuSubTitle);
				SetText(bodyLabel, kitten.KittenModel.DescriptionMenuBody);
			}
			Show();
		}

		public override void Dispose()
		{
			kitten = null;
			base.Dispose();
		}

		private static void SetText(TMPro.TextMeshPro label, string text)
		{
			if (label != null)
			{
				// A null text becomes empty, so a missing model string clears the label.
				label.text = text ?? string.Empty;
			}
		}
	}
}
