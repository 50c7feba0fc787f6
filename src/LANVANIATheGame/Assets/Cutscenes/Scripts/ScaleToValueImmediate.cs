namespace Kitty.Cutscenes
{
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    using CinemaDirector;
    using CinemaDirector.Helpers;

    /// <summary>
    /// Cutscene item. Used to set the local scale of one or more Transforms. Immediate is refering to the lack of lerping.
    /// </summary>
    [CutsceneItem("Transform", "Scale To Value Immediate", CutsceneItemGenre.ActorItem)]
    class ScaleToValueImmediateEvent : CinemaActorAction, IRevertable
    {
        [SerializeField]
        RevertMode editorRevertMode;
        /// <summary>
        /// Runtime revert defaults to Finalize, while editor revert starts at the enum's default
        /// value.
        /// </summary>
        [SerializeField]
        RevertMode runtimeRevertMode = RevertMode.Finalize;

        /// <summary>
        /// The scale to set the Transform's localScale to.
        /// </summary>
        public Vector3 ScaleValue = Vector3.one;

        /// <summary>
        /// <see cref="IRevertable.EditorRevertMode"/>
        /// </summary>
        public RevertMode EditorRevertMode
        {
            get
            {
                return editorRevertMode;
            }

            set
            {
                editorRevertMode = value;
            }
        }

        /// <summary>
        /// <see cref="IRevertable.RuntimeRevertMode"/>
        /// </summary>
        public RevertMode RuntimeRevertMode
        {
            get
            {
                return runtimeRevertMode;
            }

            set
            {
                runtimeRevertMode = value;
            }
        }

        /// <summary>
        /// <see cref="IRevertable.CacheState"/>
        /// </summary>
        public RevertInfo[] CacheState()
        {
            List<Transform> transforms = new List<Transform>(GetActors());
            List<RevertInfo> revertInfo = new List<RevertInfo>();

            for (int i = 0; i < transforms.Count; i++)
            {
                Transform actor = transforms[i];
                // Null entries are skipped, so the returned array can be shorter than the actor
                // list. Each entry records the current localScale so it can be restored on revert.
                if (actor != null)
                {
                    Transform actorTransform = actor.GetComponent<Transform>();
                    if (actorTransform != null)
                    {
                        revertInfo.Add(new RevertInfo(this, actorTransform, "localScale", actorTransform.localScale));
                    }
                }
            }

            return revertInfo.ToArray();
        }

        /// <summary>
        /// <see cref="CinemaActorAction.Initialize"/>
        /// </summary>
        public override void Initialize()
        {
            // The scale is set here, when the item is initialized, not when it is triggered.
            // Trigger and End leave it unchanged.
            base.Initialize();
            List<Transform> actors = GetActors();
            if (actors == null)
            {
                // No actor list means there is nothing to scale.
                return;
            }

            for (int i = 0; i < actors.Count; i++)
            {
                // Every actor gets the same ScaleValue, replacing its localScale outright with no
                // interpolation.
                actors[i].transform.localScale = ScaleValue;
            }
        }

        /// <summary>
        /// <see cref="CinemaActorAction.Trigger"/>
        /// </summary>
        public override void Trigger(GameObject Actor)
        {

        }

        /// <summary>
        /// <see cref="CinemaActorAction.End"/>
        /// </summary>
        public override void End(GameObject Actor)
        {

        }
    }
}
