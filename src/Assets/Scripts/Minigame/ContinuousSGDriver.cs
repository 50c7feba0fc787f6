/*
 * Scrolls automatically by spending one energy item per move of UnitsPerEnergy units and starting
 * the next move whenever one completes, so scrolling continues until energy runs out. With no
 * energy it pauses the game and offers a purchase, and a successful purchase resumes the game and
 * restarts the chain. hasMoved marks whether the chain has started, which chooses the easing of
 * the first move.
 */
using UnityEngine;

namespace Kitty.ScrollGame
{
    public class ContinuousSGDriver : SGDriver
    {
        private bool hasMoved = false;

        public ContinuousSGDriver()
            : base()
        {

        }

        public override void Init(ScrollGameInstance game)
        {
            base.Init(game);
            UpdateEnergyView();
        }

        private void TryMove()
        {
            if (game.GameData.Energy > 0)
            {
                game.GameData.SpendEnergy();
                Move(game.GameData.GameDef.EnergyDef.UnitsPerEnergy);
            }
            else
            {
                game.Pause();
                game.View2D.TryShowOutOfEnergyPopup(game.GameData.GameDef, OnEnergyPurchaseSuccessful, game.Close, game.GameData.GameModel.NumCatches);
            }
        }

        protected void OnEnergyPurchaseSuccessful()
        {
            game.Resume();
            hasMoved = false;
            TryMove();
            hasMoved = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (!hasMoved)
            {
                hasMoved = true;
                TryMove();
            }

            UpdateEnergyView();
        }

        private void UpdateEnergyView() 
        {
            float units = game.GameData.GameDef.EnergyDef.UnitsPerEnergy;
            // Equals distanceToMove / units: with 10 units per energy and 4 still to scroll, 0.4
            // is added to the whole energy count.
            float percentageForHidden = 1.0f - (units - distanceToMove) / units;

            game.View2D.SetEnergyFillbar(game.GameData.Energy + percentageForHidden);
        }

        protected override void OnMoveComplete()
        {
            TryMove();
        }

        /// <summary>
        /// Called from Move after SpendEnergy, so zero energy here means this move uses the last
        /// unit.
        /// </summary>
        protected override SGDriverCurve.EaseType EaseType()
        {
            if (game.GameData.Energy == 0)
            {
                return (hasMoved == false) ? SGDriverCurve.EaseType.StepBack : SGDriverCurve.EaseType.EaseInOut;
            }
            return (hasMoved == false) ? SGDriverCurve.EaseType.InAndOut : SGDriverCurve.EaseType.Linear;
        }
    }
}
