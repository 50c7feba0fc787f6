/*
 * Represents one harvestable fruit on a tree. It shows its sprite only while its model is
 * COLLECTIBLE and then plays a jiggle after a random delay. Init must run first: both state and
 * view updates return early while no model is set.
 */
namespace Kitty.GameStates.World.Buildings {
    public class HarvestableTreeCollectible : UnityEngine.MonoBehaviour {
        /// <summary>
        /// Range for the random delay before the jiggle, so fruits start jiggling at different
        /// moments.
        /// </summary>
        public const float MIN_ANIMATION_DELAY = 0.5f;
        public const float MAX_ANIMATION_DELAY = 2f;
        [UnityEngine.SerializeField()]
        private UnityEngine.SpriteRenderer spriteRenderer;
        [UnityEngine.SerializeField()]
        private UnityEngine.BoxCollider boxCollider;
        private UnityEngine.Animation jiggleAnimation;
        private UnityEngine.Transform cachedTransform;
        private Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel collectibleModel;
        
        public UnityEngine.Transform CachedTransform {
            get {
                if (cachedTransform == null) {
                    cachedTransform = transform;
                }
                return cachedTransform;
            }
        }
        
        public Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel CollectibleModel { get { return collectibleModel; } }
        
        public UnityEngine.BoxCollider BoxCollider { get { return boxCollider; } }
        
        public void Init (ref Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel collectibleModel) {
            // The model object is stored by reference, so CollectibleState changes made here are
            // visible through the tree's model.
            this.collectibleModel = collectibleModel;
            jiggleAnimation = GetComponentInChildren<UnityEngine.Animation>();
        }
        
        public void UpdateCollectedState (Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates state) {
            if (collectibleModel == null) {
                return;
            }
            collectibleModel.CollectibleState = state;
            UpdateView();
        }
        
        public void UpdateView () {
            if (collectibleModel == null) {
                return;
            }
            if (collectibleModel.CollectibleState == Kitty.DataModel.Buildings.HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE) {
                spriteRenderer.enabled = true;
                PlayAnimation();
            } else {
                spriteRenderer.enabled = false;
                StopAnimation();
            }
        }
        
        public void PlayAnimation () {
            if (jiggleAnimation == null) {
                return;
            }
            // For example, a drawn delay of 1.3 queues PlayAnimationInternal that long after the
            // fruit becomes collectible.
            float delay = UnityEngine.Random.Range(MIN_ANIMATION_DELAY, MAX_ANIMATION_DELAY);
            Core.DelayedCallController.DelayCall(delay, PlayAnimationInternal, false);
        }
        
        private void PlayAnimationInternal () {
            jiggleAnimation.Play();
        }
        
        public void StopAnimation () {
            if (jiggleAnimation == null) {
                return;
            }
            // Cancels a queued play before stopping, so a fruit hidden during its delay does not
            // start jiggling afterwards.
            Core.DelayedCallController.CancelCall(PlayAnimationInternal);
            jiggleAnimation.Stop();
        }
    }
}
