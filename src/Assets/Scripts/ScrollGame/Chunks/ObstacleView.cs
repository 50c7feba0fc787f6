/*
 * Runs an obstacle in a scroll-game chunk. Init applies the definition's scale and shows one
 * random child variant. Obstacles cannot be picked by the radar and are valid targets only for
 * destroy and move. ObstacleDef keeps the obstacle's scale in its config.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Kitty.Fishing;
using UnityEngine;

namespace Kitty.ScrollGame
{
    public class ObstacleView : ChunkObjectView
    {
        #region Public Methods

        public void Init(int chunkId, string obstacleGuid, Action<string> removeObject, ObstacleDef def)
        {
            base.Init(chunkId, obstacleGuid, removeObject, def);
            transform.localScale = def.Scale;

            //Pick 1 of our children (1 GO per 'variant' of this object)
            var chosen = UnityEngine.Random.Range(0, transform.childCount);
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(chosen == i);
            }
        }

        #region Tool target interface
        public override bool CanBeTargeted(SGToolInteraction interaction)
        {
            switch(interaction)
            {
                case SGToolInteraction.Radar:
                {
                    return false;
                }
            }
            return true;
        }

        public override bool IsValidTarget(SGToolInteraction interaction)
        {
            switch(interaction)
            {
                case SGToolInteraction.Destroy:
                case SGToolInteraction.Move:
                    return true;
            }
            return false;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Both effects are started, and then destroyComplete and OnComplete run immediately,
        /// without waiting for the effects to finish.
        /// </summary>
        public override void Destroy(Action destroyComplete)
        {
            FishingFXContainer.Instance.PlayRipple(transform.position, transform.parent);
            FishingFXContainer.Instance.PlayRocksExplode(transform.position, transform.parent);

            destroyComplete();
            OnComplete();
        }
        #endregion
        #endregion
    }

    public class ObstacleDef : ChunkObjectDef
    {
        #region Constructor

        public ObstacleDef(object config = null)
        :base(config)
        {
        }
        #endregion
        #region Public Properties

        public Vector3 Scale
        {
            // When the config has no scale entry, Missing.Value reaches GetVector, which falls
            // back to Vector3.one.
            get { return GetVector(gs.data.Data.Opt<object>(Config, SCALE_PATH, Missing.Value), Vector3.one); }
            // The setter passes Vector3.one and a 0.00001 threshold to SetVector along with the
            // value.
            set { SetVector(Config, SCALE_PATH, value, Vector3.one, 0.00001f); }
        }
        #endregion

        #region Private Properties

        private const string ROTATION_PATH = "rotation";
        private const string SCALE_PATH = "scale";
        #endregion
        #region Overrides

        public override ChunkObjectDef Clone()
        {
            return new ObstacleDef(gs.data.Data.Clone(Config));
        }
        #endregion
    }
}
