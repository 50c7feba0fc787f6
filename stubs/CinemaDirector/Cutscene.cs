// Stand-in for Cinema Director's Cutscene: plays the timeline items under it over game time (events fire at their fire time, actions
// start and end), and raises CutsceneFinished once its Duration has passed.
using System.Collections.Generic;
using System.Linq;
using CinemaDirector.Helpers;
using UnityEngine;

namespace CinemaDirector
{
    public enum CutsceneState
    {
        Inactive,
        Playing,
        PreviewPlaying,
        Scrubbing,
        Paused
    }

    public class CutsceneEventArgs : System.EventArgs
    {
    }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public class Cutscene : MonoBehaviour
    {
        [SerializeField] private float duration = 30f;
        [SerializeField] private bool isSkippable = true;
        [SerializeField] private bool isLooping;

        private readonly List<TimelineItem> items = new List<TimelineItem>();
        private readonly HashSet<TimelineItem> fired = new HashSet<TimelineItem>();
        private readonly HashSet<TimelineItem> ended = new HashSet<TimelineItem>();
        private readonly List<RevertInfo> revertInfo = new List<RevertInfo>();

        public event CutsceneHandler CutsceneStarted;
        public event CutsceneHandler CutsceneFinished;
        public event CutsceneHandler CutscenePaused;

        public float Duration
        {
            get { return duration; }
            set { duration = Mathf.Max(0f, value); }
        }

        public float RunningTime { get; set; }

        public CutsceneState State { get; private set; }

        public bool IsSkippable
        {
            get { return isSkippable; }
            set { isSkippable = value; }
        }

        public bool IsLooping
        {
            get { return isLooping; }
            set { isLooping = value; }
        }

        /// <summary>Starts from the beginning, or resumes when paused.</summary>
        public void Play()
        {
            if (State == CutsceneState.Paused)
            {
                State = CutsceneState.Playing;
                return;
            }
            if (State == CutsceneState.Playing)
            {
                return;
            }
            Initialize();
            State = CutsceneState.Playing;
            if (CutsceneStarted != null)
            {
                CutsceneStarted(this, new CutsceneEventArgs());
            }
        }

        public void Pause()
        {
            if (State != CutsceneState.Playing)
            {
                return;
            }
            State = CutsceneState.Paused;
            if (CutscenePaused != null)
            {
                CutscenePaused(this, new CutsceneEventArgs());
            }
        }

        /// <summary>Runs every remaining item at once and finishes.</summary>
        public void Skip()
        {
            if (!isSkippable || State == CutsceneState.Inactive)
            {
                return;
            }
            Advance(Duration);
            Finish();
        }

        /// <summary>Stops without finishing: the time goes back to 0 and revertable items are reverted.</summary>
        public void Stop()
        {
            if (State == CutsceneState.Inactive)
            {
                return;
            }
            State = CutsceneState.Inactive;
            RunningTime = 0f;
            Revert();
        }

        private void Update()
        {
            if (State != CutsceneState.Playing)
            {
                return;
            }
            float time = Mathf.Min(RunningTime + Time.deltaTime, Duration);
            Advance(time);
            if (State == CutsceneState.Playing && RunningTime >= Duration)
            {
                Finish();
            }
        }

        private void Initialize()
        {
            RunningTime = 0f;
            fired.Clear();
            ended.Clear();
            revertInfo.Clear();
            items.Clear();
            items.AddRange(GetComponentsInChildren<TimelineItem>().OrderBy(i => i.Firetime));
            foreach (TimelineItem item in items)
            {
                var revertable = item as IRevertable;
                if (revertable != null && revertable.RuntimeRevertMode == RevertMode.Revert)
                {
                    revertInfo.AddRange(revertable.CacheState() ?? new RevertInfo[0]);
                }
                item.Initialize();
            }
        }

        /// <summary>Moves the running time forward, firing the items whose times it passes.</summary>
        private void Advance(float time)
        {
            RunningTime = time;
            foreach (TimelineItem item in items.ToArray())
            {
                if (item == null)
                {
                    continue;
                }
                if (!fired.Contains(item) && item.Firetime <= time)
                {
                    fired.Add(item);
                    item.Fire();
                }
                var action = item as TimelineAction;
                if (action != null && fired.Contains(item) && !ended.Contains(item) && action.EndTime <= time)
                {
                    ended.Add(item);
                    action.FireEnd();
                }
            }
        }

        private void Finish()
        {
            State = CutsceneState.Inactive;
            RunningTime = Duration;
            Revert();
            if (CutsceneFinished != null)
            {
                CutsceneFinished(this, new CutsceneEventArgs());
            }
            if (isLooping && State == CutsceneState.Inactive)
            {
                Play();
            }
        }

        private void Revert()
        {
            foreach (RevertInfo info in revertInfo)
            {
                info.Revert();
            }
            revertInfo.Clear();
        }
    }
}
