/*
 * Base for first-time-user farm commands. Start resolves the building named by BUILDING_ID_KEY in
 * the command data and caches it when it is a FarmBuilding; otherwise the command fails.
 * Subclasses extend CacheData and the empty HandleEvent and Dispose hooks.
 */
using gs;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;
using BuildingModel = Kitty.DataModel.Buildings;
using Kitty.DataModel.Buildings;

namespace Kitty.Command
{
    public class FtueFarmBaseCommand : BaseCommand, global::Core.IEventHandler, System.IDisposable
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<FtueFarmBaseCommand>();

        protected string farmId;
        protected FarmBuilding farmBuilding;
        /// <summary>
        /// Set by FailedComplete; because CacheFarmBuilding returns nothing, a subclass extending
        /// CacheData learns of a failed lookup only through this flag.
        /// </summary>
        public bool failedToInit = false;

        public FtueFarmBaseCommand ()
        {
        }

        public override void Start()
        {
            CacheData();
        }

        virtual protected void CacheData()
        {
            CacheFarmBuilding();
        }

        public override void Complete()
        {
            base.Complete();
            // After completing, a non-null action returns colliders to their previous state.
            if(action != null)
            {
                action.ReturnCollidersToPreviousState();
            }
        }

        protected void CacheFarmBuilding()
        {
            farmId = gs.data.Data.Opt<string>(this.Data, BUILDING_ID_KEY, null);

            if (string.IsNullOrEmpty(farmId))
            {
                logger.Error("The building-id was null!");
                FailedComplete();
                return;
            }

            var building = BuildingManager.GetBuilding(farmId);
            if (building != null && building is FarmBuilding)
            {
                farmBuilding = building as FarmBuilding;
            }
            else
            {
                logger.Error("The farm with id '{0}' was null or was not a farm!", farmId);
                FailedComplete();
                return;
            }
        }

        /// <summary>
        /// The failure is marked before completing, so overrides of Complete can already see
        /// failedToInit.
        /// </summary>
        public virtual void FailedComplete ()
        {
            failedToInit = true;
            Complete();
        }

        public virtual void HandleEvent(string eventType, object eventData)
        {

        }

        public virtual void Dispose()
        {

        }
    }
}
