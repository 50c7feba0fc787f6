/*
 * Keeps a text label in step with CompetitionDataManager. Init subscribes to its start, end,
 * update and reload events, and Dispose removes the same four. An event refreshes the label only
 * while the object is active, and Show refreshes it on activation, so a hidden badge catches up
 * once it is shown.
 */
using Core;
using Kitty.Managers;
using TMPro;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// The competition's badge on the social HUD: while a competition runs it shows the time left, or the client's
    /// tasks remaining when the client takes part. It follows the competition data manager's events.
    /// </summary>
    public class CompetitionNotificationUI : MonoBehaviour, IEventHandler
    {
        [SerializeField]
        private TextMeshPro label;

        public void Init()
        {
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.COMPETITION_STARTED_EVENT, this);
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.COMPETITION_ENDED_EVENT, this);
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.COMPETITION_UPDATED_EVENT, this);
            GlobalEventDispatcher.Subscribe(CompetitionDataManager.MANAGER_RELOADED_EVENT, this);
        }

        public void Dispose()
        {
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.COMPETITION_STARTED_EVENT, this);
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.COMPETITION_ENDED_EVENT, this);
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.COMPETITION_UPDATED_EVENT, this);
            GlobalEventDispatcher.Unsubscribe(CompetitionDataManager.MANAGER_RELOADED_EVENT, this);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            UpdateView();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void UpdateView()
        {
            CompetitionDataManager manager = CompetitionDataManager.Instance;
            if (label == null || manager == null)
            {
                return;
            }
            // The label is blank before the manager loads, before the start and after the end. A
            // participant sees the number of tasks left (for example "3"); everyone else sees the
            // remaining time, formatted.
            if (!manager.IsLoaded || !manager.CompetitionStarted || manager.CompetitionEnded)
            {
                label.text = string.Empty;
            }
            else if (manager.IsClientParticipating)
            {
                label.text = manager.ClientTasksRemaining.ToString();
            }
            else
            {
                label.text = TimeUtils.TimeSpanToFormattedTime(manager.TimeUntilCompetitionEnd);
            }
        }

        public void HandleEvent(string eventName, object eventData)
        {
            // Uses activeSelf rather than activeInHierarchy, so an active badge under an inactive
            // parent still updates.
            if (gameObject.activeSelf)
            {
                UpdateView();
            }
        }
    }
}
