/*
 * Draws an energy amount as one active sprite per unit, up to the number of sprites. Larger
 * amounts switch to a surplus state with a "+N" label for the overflow, and zero switches to the
 * empty state. Repeated calls with an unchanged amount do nothing.
 */
namespace Kitty.Shindigs.Custom.UI {
    using Kitty.Shindigs.Common.UI;
    using Kitty.UI.State;

    using System;

    using TMPro;

    using UnityEngine;

    public class Christmas2017EnergyRenderer : MiniGameEnergyRenderer {
        private const String EMPTY = "Empty";
        private const String FULL = "Full";
        private const String SURPLUS = "Surplus";

        [SerializeField]
        private UIStateController fillStateController;

        [SerializeField]
        private UI2DSprite[] fillSprites;

        [SerializeField]
        private TextMeshPro surplusLabel;

        /// <summary>
        /// Starts at -1, so the first call with any non-negative amount, zero included, renders.
        /// </summary>
        private Int32 previousEnergy = -1;
        
        public Christmas2017EnergyRenderer() {
            // Deliberately left blank.
        }

        public override void UpdateRenderer(Int32 energyAmount) {
            if (energyAmount == this.previousEnergy) {
                return;
            }

            this.previousEnergy = energyAmount;

            // Zero only changes the state; the sprites are not toggled here.
            if (energyAmount == 0) {
                this.fillStateController.ChangeState(Christmas2017EnergyRenderer.EMPTY);
            } else {
                // Example: with 3 sprites, energy 5 shows Surplus, all 3 sprites and "+2", while
                // energy 2 shows Full with sprites 0 and 1.
                this.fillStateController.ChangeState(energyAmount > this.fillSprites.Length ? Christmas2017EnergyRenderer.SURPLUS : Christmas2017EnergyRenderer.FULL);

                for (int i = 0; i < this.fillSprites.Length; ++i) {
                    this.fillSprites[i].gameObject.SetActive(i < energyAmount);
                }

                // The label is written only when the controller reports the surplus state.
                if (this.fillStateController.CurrentStateName == Christmas2017EnergyRenderer.SURPLUS) {
                    this.surplusLabel.text = "+" + (energyAmount - this.fillSprites.Length).ToString();
                }
            }
        }
    }
}
