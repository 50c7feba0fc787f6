/*
 * Shows energy as one sprite per whole unit, with the last sprite partly filled for a fraction.
 * Energy beyond the sprite count appears as a "+N" label.
 */
using TMPro;
using UnityEngine;

namespace Kitty.ScrollGame
{
	public class CompoundEnergyFillbar : SGEnergyFillbar
	{
		[SerializeField] private UIBasicSprite[] fillbarSprites;
		[SerializeField] private GameObject overflowEnergyGO;
		[SerializeField] private TextMeshPro overflowEnergyLabel;
		[SerializeField] private string overflowStringReplacement = "+{0}";

		public override void SetFillbar(float energy)
		{
			float numSprites = fillbarSprites.Length;
			float decimalPlaces = energy - Mathf.FloorToInt(energy);

			// When energy overflows with a fraction, the fraction moves onto the last sprite.
			// Example: 3 sprites and 4.5 energy give 2.5, so two sprites are full and one is half
			// full, and the overflow ceil(1.5) = 2 shows as "+2".
			float setEnergy = energy > numSprites && decimalPlaces > 0
				? numSprites - 1 + decimalPlaces
				: energy
				;

			// Set fillbar
			if (numSprites > 0)
			{
				for (int i = 0; i < fillbarSprites.Length; ++i)
				{
					UIBasicSprite sprite = fillbarSprites[i];

					if (i < setEnergy)
					{
						sprite.gameObject.SetActive(true);

						// The sprite where setEnergy ends shows its fractional part.
						if (i + 1 > setEnergy)
						{
							// Partial fill
							sprite.fillAmount = setEnergy % 1;
						}
						else
						{
							// Full fill
							sprite.fillAmount = 1;
						}
					}
					else
					{
						sprite.gameObject.SetActive(false);
					}
				}
			}

			// Display the overflow energy.
			int overflowEnergy = Mathf.CeilToInt(energy - numSprites);

			if (overflowEnergyGO != default(GameObject))
			{
				overflowEnergyGO.SetActive(overflowEnergy > 0);
			}

			if (overflowEnergyLabel != default(TextMeshPro))
			{
				overflowEnergyLabel.text = overflowStringReplacement.Replace("{0}", overflowEnergy.ToString());
			}
		}
	}
}
