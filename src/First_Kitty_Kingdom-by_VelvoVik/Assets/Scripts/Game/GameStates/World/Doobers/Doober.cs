/*
 * A collectible NGUI icon that is set up from a data dictionary and a target, can be tapped or
 * auto-clicked, and flies to a destination before fading out and reporting its end through
 * callbacks. Init resets depth, collider, tweens and effects, so it can be called again on the
 * same instance; Dispose drops callbacks and tween handlers. UI-space moves go through
 * BeginCollectionTween, which waits for the collect animation, may play a bonus offset tween, and
 * then runs a LeanTween spline. World-space moves drive an NGUI TweenPosition in world
 * coordinates, and LateUpdate projects that point into UI space each frame. Completion fires
 * TweenCompleteCallback, then may fade out, and the end of the fade calls SelfDestruct.
 */
using System;
using System.Collections.Generic;
using gs;
using I2.Loc;
using UnityEngine;
using Kitty.Managers;
using gs.util;
using Kitty.UI.State;
using Kitty.Utils;
using Kitty.UI;

namespace Kitty.GameStates.World.Doobers {

    public class Doober : MonoBehaviour {
        /// <summary>
        /// dooberSC is put into this state when a collection tween begins.
        /// </summary>
        public const string STATE_COLLECTING = "Collecting";

        public const string STATE_GOOD_LIST_NEXT = "GoodListNext";
        public const string STATE_GOOD_LIST_NOT_NEXT = "GoodListNotNext";

        /// <summary>
        /// Basic and Shoot run an NGUI tween in world space, with Shoot also restarting a height
        /// tween. Curve converts the target to UI-local space and takes the collect-animation and
        /// spline path.
        /// </summary>
        public enum WorldTweenType { Basic, Curve, Shoot };

        /// <summary>
        /// Read through TryGetData; the "itemquantity" entry decides whether the quantity label
        /// shows.
        /// </summary>
        public IDictionary<string,object> Data;

        private static gs.log.Logger logger = LoggerFactory.GetLogger<Doober>();
        /// <summary>
        /// Root widget depth that SetDepth uses when it is passed -1.
        /// </summary>
        const int DOOBER_DEPTH = 10001;
        const string DOOBER_COLLECT_ANIM = "DooberCollect";

        private UIWidget dooberWidget;
        public object Target;
        private int depth;
        /// <summary>
        /// ClickCallback fires from OnClick, TweenCompleteCallback from OnTweenComplete and
        /// DestroyedCallback from SelfDestruct; Dispose nulls all three.
        /// </summary>
        public Action<Doober> ClickCallback;
        public Action<Doober> TweenCompleteCallback;
        public Action<Doober> DestroyedCallback;

        [SerializeField] private UIAsyncTexture texture;
        [SerializeField] private GameObject backgroundSprite;
        [SerializeField] private GameObject quantityBacking;
        [SerializeField] private TMPro.TextMeshPro quantityLabel;
        [SerializeField] private UIButton button;
        [SerializeField] private Transform dooberScaleTransform;
        /// <summary>
        /// Written by each tween start; OnTweenComplete reads it to decide whether to fade out and
        /// self-destruct or just stop.
        /// </summary>
        private bool destroyOnTweenComplete = true;
        public float IdleTimeOffset { get; set; }
        /// <summary>
        /// World-space tween that is currently running. LateUpdate follows its value, and while it
        /// is null the icon stays pinned to targetWorldPosition.
        /// </summary>
        private TweenPosition activePositionTween;

        [Header("Tweens")]
        [SerializeField] private TweenPosition basicTweenPosition;

        [SerializeField] private TweenPosition shootTweenPostion;
        [SerializeField] private TweenPosition shootHeightTweenPosition;

        [SerializeField] private TweenScale tweenScale;
        [SerializeField] private TweenAlpha tweenAlpha;
        /// <summary>
        /// Their authored from/to values act as offsets; LocalPosTweener adds the start position to
        /// them.
        /// </summary>
        [SerializeField] private TweenPosition bonusTweenExisting;
        [SerializeField] private TweenPosition bonusTweenNew;
        public DooberBonusType BonusType { get; set;}
        [SerializeField] private Collider dooberCollider;

        [Header("Curve")]
        [SerializeField] float curveSpeed = 500f;
        [SerializeField] float minCurveTime = 0.5f;
        [SerializeField] float maxCurveTime = 0.8f;
        /// <summary>
        /// Fraction of the straight path at which the spline's middle point sits.
        /// </summary>
        [SerializeField] float minCurveTarget = 0.55f;
        [SerializeField] float maxCurveTarget = 0.65f;
        /// <summary>
        /// Horizontal offset range, in local units, applied to that middle point.
        /// </summary>
        [SerializeField] float minCurveAmount = 150f;
        [SerializeField] float maxCurveAmount = 300f;

        [Header("Animations")]
        [SerializeField] private Animation dooberAnimation;
        [SerializeField] private AnimatorProxy animatorProxy;

        [Header("FX")]
        [SerializeField] private ParticleSystem trailParticle;
        [SerializeField] private ParticleSystem readySparkle;

        [Header("States")]
        [SerializeField] private UIStateController dooberSC;
        public UIStateController DooberSC { get { return dooberSC; } }

        /// <summary>
        /// Gates the projection in LateUpdate; TweenWorldPosition sets it and TweenPosition clears
        /// it.
        /// </summary>
        bool InWorldSpace;
        Vector3 targetWorldPosition;

        /// <summary>
        /// LeanTween handle of the pending auto click. OnClick and a new SetAutoClickTimer cancel
        /// it, so at most one auto click stays queued.
        /// </summary>
        LTDescr autoClickDesc;
        /// <summary>
        /// Created once by ResetBonusTweens, where they capture the authored from/to values, and
        /// reset on later Inits.
        /// </summary>
        LocalPosTweener bonusTweenExistingWrapper;
        LocalPosTweener bonusTweenNewWrapper;

        /// <summary>
        /// Kept so the same delegate instances can be removed from their tweens later, which stops
        /// stale handlers piling up across reuse.
        /// </summary>
        EventDelegate positionCompleteDel;
        EventDelegate onFadeoutDel;

        /// <summary>
        /// A depth of -1 selects DOOBER_DEPTH. The alpha tween is reset to 1→0 and disabled, so the
        /// icon starts fully visible.
        /// </summary>
        public void Init(IDictionary<string,object> data,  object target, int depth = -1) {
            this.name = "Doober";

            this.Data = data;
            this.Target = target;
            this.transform.rotation = Quaternion.identity;
            backgroundSprite.gameObject.SetActive(false);

            // SetDepth reads dooberWidget, so the lookup has to come first.
            dooberWidget = GetComponent<UIWidget>();
            SetDepth(depth);

            SetColliderEnabled(true);

            this.tweenAlpha.enabled = false;
            this.tweenAlpha.from = 1.0f;
            this.tweenAlpha.to = 0.0f;
            this.tweenAlpha.ResetToBeginning();
            
            this.tweenScale.ResetToBeginning();
            
            ResetBonusTweens();
            
            SetTrailParticleActive(false);
            SetReadySparkleActive(true);
            // Reads Data, so it has to follow the assignment above.
            TryShowQuantity();

            BonusType = DooberBonusType.None;
        } 

        /// <summary>
        /// Removes the fade handler and the position handler from the basic and shoot tweens so
        /// later completions don't call back into this doober, and clears the icon asset id if one
        /// is set.
        /// </summary>
        public void Dispose() {
            activePositionTween = null;
            ClickCallback = null;
            TweenCompleteCallback = null;
            logger.Debug("Disposing doober {0}", gameObject.GetInstanceID());
            DestroyedCallback = null;


            if (onFadeoutDel != null) {
                this.tweenAlpha.RemoveOnFinished(onFadeoutDel);
            }
            if (positionCompleteDel != null) {
                this.basicTweenPosition.RemoveOnFinished (positionCompleteDel);
                this.shootTweenPostion.RemoveOnFinished (positionCompleteDel);
            }

            if (!String.IsNullOrEmpty(texture.TextureAssetId)) {
                texture.TextureAssetId = null;
            }
        }

		/// <summary>
		/// Children keep their depth offset from the root. For example, a root at 10001 with a
		/// child at 10003, moved to depth 50, leaves the child at 10003 - 10001 + 50 = 52.
		/// </summary>
		public void SetDepth(int depth) {
			int originalDepth = dooberWidget.depth;
			dooberWidget.depth = (depth != -1) ? depth : DOOBER_DEPTH;

			UIWidget[] children = GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in children) {
				// GetComponentsInChildren includes the root's own widget, which has already been
				// set.
				if (w != dooberWidget) {
					w.depth -= originalDepth;
					w.depth += dooberWidget.depth;
				}
			}
		}

		public void SetColliderEnabled(bool enabled) {
			dooberCollider.enabled = enabled;
		}

		public void SetIcon(string assetKey) {
			texture.SetTextureAssetId(assetKey);
		}

		public void SetIconScale(Vector3 localScale) {
		    dooberScaleTransform.localScale = localScale;
		}

		private void TryShowQuantity() {
			int itemQuantity;
			// The label shows only for quantities above 1; a missing key, 1, 0 or a negative value
			// hides it.
			if (TryGetData<int>("itemquantity", out itemQuantity) && itemQuantity > 1) {
				quantityBacking.SetActive(true);
				quantityLabel.text = itemQuantity.ToString();
			}
			else {
			    quantityBacking.SetActive(false);
			}
		}

		public void SetBackgroundActive(bool active) { backgroundSprite.gameObject.SetActive(active); }

		public bool TryGetData<T>(string dataId, out T data) {
			data = default(T);
			if (Data == null || !Data.ContainsKey(dataId)) return false;
			// The unboxing cast throws InvalidCastException when the stored object is not a boxed
			// T, for example a long read as int.
			data = (T)Data[dataId];
			return true;
		}

        /// <summary>
        /// Also the target of the auto-click timer. The collider is turned off first so repeat taps
        /// do nothing, and any pending auto click is cancelled so it cannot click a second time.
        /// </summary>
        public void OnClick() {
            SetColliderEnabled(false);
            if (autoClickDesc != null) {
                LeanTween.cancel(autoClickDesc.uniqueId);
            }

            AudioManager.PlayAudio("sfx_collect_doober");

            if (ClickCallback != null) ClickCallback(this);
        }

        void OnClickAnimationComplete(string animName) {
            if (animName == DOOBER_COLLECT_ANIM) {
                // Unsubscribes before invoking so ClickCallback fires once per collect animation.
                animatorProxy.AnimationComplete -= OnClickAnimationComplete;
                if (ClickCallback != null) ClickCallback(this);
            }
        }

        /// <summary>
        /// The alpha is reset to 1 before playing, so a repeated fade starts visible. With
        /// setCompleteCallback the finish leads through OnFadeOutFinished to SelfDestruct.
        /// </summary>
        public void FadeOut(bool setCompleteCallback) {
            this.tweenAlpha.from = 1f;
            this.tweenAlpha.to = 0f;
            this.tweenAlpha.ResetToBeginning();

            if (setCompleteCallback) {
                onFadeoutDel = new EventDelegate(OnFadeOutFinished);
                this.tweenAlpha.AddOnFinished(onFadeoutDel);
            }

            this.tweenAlpha.PlayForward();
        }

        public void ScaleUp() {
            this.tweenScale.ResetToBeginning();
           
            this.tweenScale.enabled = true;
            this.tweenScale.PlayForward();
        }
        
        /// <summary>
        /// After time seconds OnClick runs exactly as if the icon were tapped.
        /// </summary>
        public void SetAutoClickTimer(float time) {
            if (autoClickDesc != null) {
                LeanTween.cancel(autoClickDesc.uniqueId);
            }

            autoClickDesc = LeanTween.delayedCall(time, OnClick);
        }

        void OnFadeOutFinished() {
            // Removing the handler means a later fade on a reused doober won't self-destruct
            // unless it asks to.
            if (onFadeoutDel != null ) {
                this.tweenAlpha.RemoveOnFinished(onFadeoutDel);
            }
            SelfDestruct();
        }

        /// <summary>
        /// Destroys nothing itself; it only clears Target and hands the doober to
        /// DestroyedCallback.
        /// </summary>
        public void SelfDestruct() {
            logger.Debug("Destroying doober {0}", gameObject.GetInstanceID());
            Target = null;
            if (DestroyedCallback != null) DestroyedCallback(this);
        }

        /// <summary>
        /// Converts a point seen by the active game camera into this transform's local UI
        /// coordinates.
        /// </summary>
        public void SetWorldPosition(Vector3 worldPosition) {
            this.transform.localPosition = NGUIMath.WorldToLocalPoint(
                worldPosition, CameraManager.ActiveCamera.Camera, UICamera.mainCamera, this.transform);
        }

        public void TweenPosition(Transform target, bool destroyOnComplete = true) {
            TweenPosition(target.localPosition, destroyOnComplete);
        }

        /// <summary>
        /// z is forced to 0 to keep the icon on the UI plane; the move starts only after the
        /// collect animation.
        /// </summary>
        public void TweenPosition(Vector3 position, bool destroyOnComplete = true) {
            InWorldSpace = false;
            BeginCollectionTween(this.transform.localPosition, new Vector3(position.x, position.y, 0), destroyOnComplete);   
        }

        public void TweenWorldPosition(Vector3 worldPosition, WorldTweenType tweenType = WorldTweenType.Basic, bool destroyOnComplete = true) {
            // The current UI-space position is turned into a world point, so the NGUI tween
            // interpolates in world space and LateUpdate maps it back.
            Vector3 from = CameraManager.ActiveCamera.UISpaceToWorldPosition(this.transform.position);
            targetWorldPosition = worldPosition;
            InWorldSpace = true;
            switch (tweenType) {
                case WorldTweenType.Basic:
                TweenPositionInternal(from, targetWorldPosition, destroyOnComplete, basicTweenPosition);
                break;
                case WorldTweenType.Curve:
                // TweenPosition sets InWorldSpace back to false, so this case runs entirely in
                // UI-local space.
                TweenPosition(NGUIMath.WorldToLocalPoint(
                    targetWorldPosition, CameraManager.ActiveCamera.Camera, UICamera.mainCamera, this.transform), destroyOnComplete);
                break;
                case WorldTweenType.Shoot:

                // The height tween is restarted alongside the straight shoot tween, so both play
                // together.
                shootHeightTweenPosition.ResetToBeginning();
                shootHeightTweenPosition.PlayForward();

                TweenPositionInternal(from, targetWorldPosition, destroyOnComplete, shootTweenPostion);
                break;
            }
        }

        /// <summary>
        /// ClearAllEvents drops handlers left from an earlier collection, and the lambda clears
        /// them again so it runs once. Movement begins only when the collect animation reports
        /// completion, and the collider stays off during the flight.
        /// </summary>
        void BeginCollectionTween(Vector3 from, Vector3 to, bool destroyOnComplete) {
            SetReadySparkleActive(false);
            dooberSC.ChangeState(STATE_COLLECTING);
            transform.localPosition = from;

            animatorProxy.ClearAllEvents();
            animatorProxy.AnimationComplete += (string animation) => {
                if (animation == DOOBER_COLLECT_ANIM) {
                    animatorProxy.ClearAllEvents();
                    switch (this.BonusType) {
                        case DooberBonusType.Primary:
                            //FX
                            DooberBonusFXController.Instantiate(transform.parent, transform.position, dooberWidget.depth + 1);
                            bonusTweenExistingWrapper.Start(from, (Vector3 bonusFinishPos) => {
                                TweenPositionCurve(bonusFinishPos, to, destroyOnComplete);
                            });
                            break;
                        case DooberBonusType.Secondary:
                            bonusTweenNewWrapper.Start(from, (Vector3 bonusFinishPos) => {
                                TweenPositionCurve(bonusFinishPos, to, destroyOnComplete);
                            });
                            break;
                        default:
                            TweenPositionCurve(from, to, destroyOnComplete);
                            break;
                    }
                }
            };

            dooberAnimation.Play(DOOBER_COLLECT_ANIM);
            SetColliderEnabled(false);
        }

        void TweenPositionCurve(Vector3 from, Vector3 to, bool destroyOnComplete) {
            destroyOnTweenComplete = destroyOnComplete;
            SetTrailParticleActive(true);

            // LeanTween splines use their first and last points as control handles, so the start
            // and end are each listed twice to make the path pass through them.
            List<Vector3> splinePoints = new List<Vector3>() { from, from };

            float distance = Vector3.Distance(from, to);
            Vector3 direction = Vector3.Normalize(to - from);
            direction = new Vector3(direction.y, direction.x);
            
            float curveProgress = UnityEngine.Random.Range(minCurveTarget, maxCurveTarget);
            float curveAmount = UnityEngine.Random.Range(minCurveAmount, maxCurveAmount);
            
            //Change the curveAmount based on which side of the screen we're on
            curveAmount *= (from.x < to.x) ? 1.0f : -1.0f;

            // The middle point sits curveProgress of the way along the straight line, then shifts
            // sideways. For example, distance 400 and progress 0.6 put it 240 units from the
            // start, then 150–300 units left or right.
            Vector3 midPoint = Vector3.MoveTowards(from, to, (distance * curveProgress));
            midPoint.x += curveAmount;
            splinePoints.Add(midPoint);

            splinePoints.Add(to);
            splinePoints.Add(to);

            float time = distance / curveSpeed;
            
            time = Mathf.Clamp(time, minCurveTime, maxCurveTime);
            
            // The shrink uses the same time and easing as the move, so the icon reaches zero size
            // as it arrives; only the move triggers OnTweenComplete.
            LeanTween.scale(this.gameObject, Vector3.zero, time).setEase(LeanTweenType.easeInCubic);
            LeanTween.moveSplineLocal(this.gameObject, splinePoints.ToArray(), time).setEase(LeanTweenType.easeInCubic).setOnComplete(OnTweenComplete);
        }

        void TweenPositionInternal(Vector3 from, Vector3 to, bool destroyOnComplete, TweenPosition tweenPosition) {
            destroyOnTweenComplete = destroyOnComplete;
            tweenPosition.from = from;
            tweenPosition.to = to;
            tweenPosition.enabled = true;
            // Removing the old delegate from this tween before adding a new one leaves a single
            // completion handler on it.
            if (positionCompleteDel != null) {
                tweenPosition.RemoveOnFinished(positionCompleteDel);
            }

            positionCompleteDel = new EventDelegate(OnTweenComplete);

            tweenPosition.AddOnFinished(positionCompleteDel);
            tweenPosition.ResetToBeginning();
            tweenPosition.PlayForward();

            // Set last, so LateUpdate starts following this tween only once it is configured.
            activePositionTween = tweenPosition;
        }

        /// <summary>
        /// Unity calls LateUpdate after every Update in the frame, so the tween's current value is
        /// projected: game camera viewport, then UI camera world point, with z flattened to 0.
        /// </summary>
        void LateUpdate() {
            if (InWorldSpace) {
                Vector3 pos;
                if (activePositionTween != null) {
                    pos = activePositionTween.value;
                }
                else {
                    pos = targetWorldPosition;
                }
                Vector3 viewportPos = CameraManager.ActiveCamera.Camera.WorldToViewportPoint(pos);
                viewportPos = KittyUICamera.ActiveInstance.ViewportToWorldPoint(viewportPos);
                viewportPos.z = 0f;
                transform.position = viewportPos;
            }
        }

        public void SetTrailParticleActive(bool active) { trailParticle.gameObject.SetActive(active); }

        public void SetReadySparkleActive(bool active) { readySparkle.gameObject.SetActive(active); }

        /// <summary>
        /// TweenCompleteCallback runs before any fade, while the doober is still in place. When
        /// destroyOnTweenComplete is false it stops there and the icon stays; otherwise it fades
        /// and self-destructs, with the collider re-enabled during the fade.
        /// </summary>
        public void OnTweenComplete() {
            if (positionCompleteDel != null) {
                activePositionTween.RemoveOnFinished(positionCompleteDel);
                positionCompleteDel = null;
            }
            activePositionTween = null;
            if (TweenCompleteCallback != null) {
                TweenCompleteCallback(this);
            }
            if (!destroyOnTweenComplete) {
                return;
            }

            FadeOut(true);
            SetColliderEnabled(true);
        }

        /// <summary>
        /// Start adds the start position into from/to, so later Inits restore the values captured
        /// on the first call.
        /// </summary>
        private void ResetBonusTweens() {
            if (bonusTweenExistingWrapper == null) {
                bonusTweenExistingWrapper = new LocalPosTweener(bonusTweenExisting);
            } else {
                bonusTweenExistingWrapper.Reset();
            }
            if (bonusTweenNewWrapper == null) {
                bonusTweenNewWrapper = new LocalPosTweener(bonusTweenNew);
            } else {
                bonusTweenNewWrapper.Reset();
            }
        }

        /// <summary>
        /// Plays a tween whose authored positions are offsets from a start point. For example, an
        /// authored (0,0)→(0,80) started at (100,50) runs (100,50)→(100,130) and reports (100,130);
        /// without Reset a second Start would add the offset again.
        /// </summary>
        private class LocalPosTweener {
            private readonly TweenPosition tween;
            private readonly Vector3 origFrom;
            private readonly Vector3 origTo;

            public LocalPosTweener(TweenPosition tween) {
                this.tween = tween;
                this.origFrom = tween.from;
                this.origTo = tween.to;

                this.tween.enabled = false;
            }

            public void Reset() {
                tween.from = origFrom;
                tween.to = origTo;
                tween.ResetToBeginning();
                tween.enabled = false;
            }

            public void Start(Vector3 startPos, Action<Vector3> onComplete) {
                tween.from += startPos;
                tween.to += startPos;
                // SetOnFinished replaces the tween's earlier finish handlers, so only the newest
                // onComplete fires.
                tween.SetOnFinished(delegate {
                    tween.enabled = false;
                    onComplete(this.tween.to);
                });
                tween.enabled = true;
            }
        }
    }
}
