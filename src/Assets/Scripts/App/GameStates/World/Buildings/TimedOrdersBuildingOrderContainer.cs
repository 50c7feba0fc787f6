/*
 * Fills the child crate containers with an order set's cargo, one container per cargo model,
 * either at once or staggered through coroutines. Each filled crate counts toward the total, and
 * CratesCreatedEvent fires when the count reaches the number of cargo models. Dispose releases
 * every crate and stops any staggered fills that are still waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.AsyncTasks;
using Kitty.DataModel;
using UnityEngine;

namespace Kitty.GameStates.World.Buildings
{
    public class TimedOrdersBuildingOrderContainer : MonoBehaviour
    {
        public const int NUM_CRATES_PER_CONTAINER = 3;

        [SerializeField] private float createCreationDelay = 0.4f;
        [SerializeField] private float crateCreationStaggerTime = 0.2f;

        private TimedOrdersBuildingCrateContainer[] crateContainers;
        private TimedOrdersOrderSetModel orderSetModel;

        public Action<TimedOrdersBuildingOrderContainer> CratesCreatedEvent;

        private int numCratesCreated;

        public void Init(TimedOrdersOrderSetModel orderSetModel, bool staggerCrateCreation)
        {
            this.orderSetModel = orderSetModel;
            // Inactive children are included, and there must be at least as many containers as
            // cargo models.
            crateContainers = GetComponentsInChildren<TimedOrdersBuildingCrateContainer>(true);

            numCratesCreated = 0;

            for (int i = 0; i < orderSetModel.CargoModels.Count; i++)
            {
                if (staggerCrateCreation)
                {
                    StartCoroutine(CreateStaggeredCrate(i));
                }
                else
                {
                    crateContainers[i].Init(orderSetModel.CargoModels[i]);
                    OnCrateCreated();
                }
            }
        }

        private IEnumerator CreateStaggeredCrate(int index)
        {
            // With the default values, crate 2 waits 2 * 0.2 + 0.4 = 0.8 seconds.
            yield return new WaitForSeconds((index * crateCreationStaggerTime) + createCreationDelay);

            crateContainers[index].Init(orderSetModel.CargoModels[index]);

            OnCrateCreated();
        }

        private void OnCrateCreated()
        {
            // With no cargo models nothing is created, so the event never fires.
            if (++numCratesCreated >= orderSetModel.CargoModels.Count
                && CratesCreatedEvent != null)
            {
                CratesCreatedEvent(this);
            }
        }

        public void Dispose()
        {
            foreach (var crateContainer in crateContainers)
            {
                crateContainer.Dispose();
            }

            // Stops pending staggered crates from filling containers after those containers were
            // disposed.
            StopAllCoroutines();
        }

        public TimedOrdersBuildingCrateContainer[] CrateContainers => crateContainers;
    }
}
