/*
 * Base scroll driver: Move advances the data model at once and builds an eased curve, and each
 * Update samples that curve to scroll the 3D view until it ends, then calls OnMoveComplete. Init
 * must run before Move or Update, which both use the stored game.
 */
using UnityEngine;

namespace Kitty.ScrollGame
{
    public class SGDriver
    {
        protected ScrollGameInstance game;
        protected float distanceToMove;
        protected SGDriverCurve driverCurve;

        public SGDriver()
        {

        }

        public virtual void Init(ScrollGameInstance game)
        {
            this.game = game;
            this.distanceToMove = 0.0f;
        }

        public virtual void Dispose()
        {
            this.game = null;
        }

        protected void Move(float moveAmount)
        {
            game.GameData.Move(moveAmount);
            driverCurve = new SGDriverCurve(moveAmount, game.GameData.GameDef.ScrollSpeedUnitsPerSecond, EaseType());
            distanceToMove += moveAmount;

            if (game.View3D.GameCharacter != null)
                game.View3D.GameCharacter.TryPlayMoveStart();
        }

        public virtual void Update(float dt)
        {
            if (driverCurve != null)
            {
                float distanceLeft = driverCurve.Sample(dt);
                game.View3D.UpdateScroll(distanceLeft);

                // distanceToMove is the requested distance the view has not yet shown; subclasses
                // read it.
                distanceToMove -= distanceLeft;

                if (driverCurve.HasReachedEnd())
                {
                    // Cleared before OnMoveComplete so a Move started there keeps its new curve.
                    driverCurve = null;
                    OnMoveComplete();
                }
            }
        }

        protected virtual SGDriverCurve.EaseType EaseType()
        {
            return SGDriverCurve.EaseType.Linear;
        }

        public virtual void OnToolUsed(float moveAmount, System.Action onComplete)
        {

        }

        protected virtual void OnMoveComplete() { }
    }
}
