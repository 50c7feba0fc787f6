// Stand-in for Cinema Director's timeline items and track groups: events (CinemaActorEvent) and actions (CinemaActorAction) placed
// under a track group (ActorTrackGroup, MultiActorTrackGroup) whose actors they act on, and the CutsceneItem attribute.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CinemaDirector
{
    public enum CutsceneItemGenre
    {
        GlobalItem,
        ActorItem,
        MultiActorTrackItem,
        AudioClipItem
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CutsceneItemAttribute : Attribute
    {
        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
            Category = category;
            Label = label;
            Genres = genres;
        }

        public string Category { get; private set; }
        public string Label { get; private set; }
        public CutsceneItemGenre[] Genres { get; private set; }
    }

    /// <summary>A group of tracks in a cutscene; the items below it act on its actors.</summary>
    public abstract class TrackGroup : MonoBehaviour
    {
        public abstract List<Transform> GetActors();
    }

    public class ActorTrackGroup : TrackGroup
    {
        [SerializeField] private Transform actor;

        public Transform Actor
        {
            get { return actor; }
            set { actor = value; }
        }

        public override List<Transform> GetActors()
        {
            var actors = new List<Transform>();
            if (actor != null)
            {
                actors.Add(actor);
            }
            return actors;
        }
    }

    public class MultiActorTrackGroup : TrackGroup
    {
        [SerializeField] private List<Transform> actors = new List<Transform>();

        public List<Transform> Actors
        {
            get { return actors; }
            set { actors = value ?? new List<Transform>(); }
        }

        public override List<Transform> GetActors()
        {
            return new List<Transform>(actors);
        }
    }

    /// <summary>Something on a cutscene's timeline that happens at its fire time.</summary>
    public abstract class TimelineItem : MonoBehaviour
    {
        [SerializeField] protected float firetime;

        public float Firetime
        {
            get { return firetime; }
            set { firetime = Mathf.Max(0f, value); }
        }

        /// <summary>The cutscene this item is under.</summary>
        public Cutscene Cutscene
        {
            get { return GetComponentInParent<Cutscene>(); }
        }

        /// <summary>Called when the cutscene starts playing.</summary>
        public virtual void Initialize()
        {
        }

        /// <summary>Called when the running time reaches <see cref="Firetime"/>.</summary>
        internal virtual void Fire()
        {
        }

        /// <summary>The actors of the track group this item is under (none when it is under no track group).</summary>
        protected List<Transform> ActorsOfTrackGroup()
        {
            TrackGroup group = GetComponentInParent<TrackGroup>();
            return group != null ? group.GetActors() : new List<Transform>();
        }
    }

    /// <summary>A timeline item that lasts from its fire time for <see cref="Duration"/>.</summary>
    public abstract class TimelineAction : TimelineItem
    {
        [SerializeField] protected float duration;

        public float Duration
        {
            get { return duration; }
            set { duration = Mathf.Max(0f, value); }
        }

        public float EndTime
        {
            get { return firetime + duration; }
        }

        /// <summary>Called when the running time reaches <see cref="EndTime"/>.</summary>
        internal virtual void FireEnd()
        {
        }
    }

    /// <summary>An event that is triggered once for each actor at its fire time.</summary>
    public abstract class CinemaActorEvent : TimelineItem
    {
        public abstract void Trigger(GameObject actor);

        public virtual void Reverse(GameObject actor)
        {
        }

        public List<Transform> GetActors()
        {
            return ActorsOfTrackGroup();
        }

        internal override void Fire()
        {
            foreach (Transform actor in GetActors())
            {
                if (actor != null)
                {
                    Trigger(actor.gameObject);
                }
            }
        }
    }

    /// <summary>An action that is triggered for each actor at its fire time and ended for each at its end time.</summary>
    public abstract class CinemaActorAction : TimelineAction
    {
        public abstract void Trigger(GameObject actor);

        public abstract void End(GameObject actor);

        public List<Transform> GetActors()
        {
            return ActorsOfTrackGroup();
        }

        internal override void Fire()
        {
            foreach (Transform actor in GetActors())
            {
                if (actor != null)
                {
                    Trigger(actor.gameObject);
                }
            }
        }

        internal override void FireEnd()
        {
            foreach (Transform actor in GetActors())
            {
                if (actor != null)
                {
                    End(actor.gameObject);
                }
            }
        }
    }
}
