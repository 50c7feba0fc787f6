/*
 * Recycles Doober instances so that spawning doesn't clone the prefab each time. Create clones the
 * prefab, records it in the full list and parks it inactive under the container. Retrieve pops a
 * free doober or creates a new one and listens for its DestroyedCallback; OnDooberDestroyed then
 * puts it back on the free stack instead of letting it go. allInstances holds every doober ever
 * made and availableInstances only the idle ones, so the difference in their counts is the number
 * in use.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs;
using gs.log;
using UnityEngine;

#endregion

namespace Kitty.GameStates.World.Doobers
{
    public class DooberPool : IDisposable
    {
        #region Fields

        private Doober prefab;

        private Transform container;

        /// <summary>
        /// Holds every doober this pool created, in use or idle; only Dispose clears it.
        /// </summary>
        private List<Doober> allInstances;

        private Stack<Doober> availableInstances;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<DooberPool>();

        #endregion

        #region Constructor

        /// <summary>
        /// initialCount doobers are built up front, all inactive. A negative count throws from the
        /// List constructor.
        /// </summary>
        public DooberPool(Doober prefab, Transform container, int initialCount)
        {
            if (prefab == null)
            {
                throw new ArgumentNullException("prefab");
            }

            this.prefab = prefab;
            this.container = container;
            allInstances = new List<Doober>(initialCount);
            availableInstances = new Stack<Doober>(initialCount);

            logger.Debug("Creating {0} initial pooled doobers", initialCount);
            for (int i = 0; i < initialCount; ++i)
            {
                availableInstances.Push(Create());
            }
        }

        #endregion

        #region Properties

        private string PoolState
        {
            get
            {
                return string.Format("[ Free: {0}, Active: {1} ]", availableInstances.Count,
                                     allInstances.Count - availableInstances.Count);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (logger.IsLevelEnabled(LogLevel.DEBUG))
            {
                logger.Debug("Cleaning up {0} remaining doobers in dispose; pool state: {1}", allInstances.Where(x=>x != null).Count(),
                             PoolState);
            }

            // The null filter uses Unity's overloaded equality, so doobers whose GameObjects were
            // already destroyed elsewhere are skipped.
            foreach (Doober doober in allInstances.Where(x=>x != null))
            {
                UnityEngine.Object.Destroy(doober.gameObject);
            }

            allInstances.Clear();
            availableInstances.Clear();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The pool never runs dry. With an empty free stack a fresh doober is created and added to
        /// allInstances, so the pool grows by one.
        /// </summary>
        public Doober Retrieve()
        {
            bool pooled = availableInstances.Count > 0;
            Doober doober = !pooled ? Create() : availableInstances.Pop();
            // A handler is added on each retrieval and removed again on reclaim, so a doober
            // carries at most one pool handler.
            doober.DestroyedCallback += OnDooberDestroyed;
            doober.gameObject.SetActive(true);


            if (logger.IsLevelEnabled(LogLevel.DEBUG))
            {
                logger.Debug("Retrieving {0} doober {1}; Pool state: {2}", 
                    !pooled ? "UNPOOLED" : "POOLED",
                    doober.gameObject.GetInstanceID(),
                    PoolState);
            }

            return doober;
        }

        #endregion

        #region Private Methods

        private Doober Create()
        {
            Doober doober = GameObjectUtils.InstantiateByComponent(prefab);
            allInstances.Add(doober);
            doober.transform.SetParent(container, false);
            doober.gameObject.SetActive(false);
            return doober;
        }

        #endregion

        #region Event Handlers

        private void OnDooberDestroyed(Doober doober)
        {
            // Unsubscribing first keeps that single handler across repeated retrieve and reclaim
            // cycles. The doober is then reset through its own Dispose and hidden before it is
            // reused.
            doober.DestroyedCallback -= OnDooberDestroyed;

            doober.Dispose();
            doober.gameObject.SetActive(false);
            availableInstances.Push(doober);

            if (logger.IsLevelEnabled(LogLevel.DEBUG))
            {
                logger.Debug("Reclaiming destroyed doober {0}; Pool state: {1}",
                    doober.gameObject.GetInstanceID(),
                    PoolState);
            }
        }

        #endregion
    }
}
