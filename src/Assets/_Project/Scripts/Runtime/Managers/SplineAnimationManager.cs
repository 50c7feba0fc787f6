/*
 * Runs LeanTween value tweens that move a parameter from 0 to 1 along an LTSpline built from
 * caller-supplied points, reporting positions and waypoint hits through callbacks. Animations are
 * kept in a static map keyed by id. CreateSplineAnimation refuses a duplicate id, and
 * DestroySplineAnimation removes the entry and disposes the animation, so an id can be reused only
 * after it is destroyed. The caller starts and stops each SplineAnimation; its tween drives
 * OnUpdate every frame and OnComplete at the end of each pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Kitty.Utils;
using gs.log;

namespace Kitty.Managers
{
    /// <summary>
    /// Static convenience class to manage spline animations (and related LeanTween wrappers)
    /// </summary>
    public static class SplineAnimationManager
    {
        #region Static Fields
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger>(); 

        private static Dictionary<string, SplineAnimation> splineAnimationMap = new Dictionary<string, SplineAnimation>();
        #endregion

        #region Static Methods
        public static SplineAnimation CreateSplineAnimation(string id, GameObject gameObject, List<SplineAnimationPoint> splinePoints, float duration, Action<Vector3> onUpdateCallback, Action<SplineAnimationPoint> onPointReachedCallback, Action onCompleteCallback)
        {
            // Attempt to find this animation
            if (splineAnimationMap.ContainsKey(id))
            {
                // A duplicate id is logged and null is returned while the existing animation stays
                // untouched, so callers must check for null.
                logger.Error("SplineAnimationManager already contains an active animation with id '{0}'!", id);
                return null;
            }

            // Otherwise create a new one
            SplineAnimation splineAnimation = new SplineAnimation(id, gameObject, splinePoints, duration, onUpdateCallback, onPointReachedCallback, onCompleteCallback);
            // The animation is registered but not started; callers call Start on the returned
            // object.
            splineAnimationMap.Add(id, splineAnimation);

            return splineAnimation;
        }

        public static void DestroySplineAnimation(string id)
        {
            // Attempt to find this animation
            SplineAnimation splineAnimation;
            // Unknown ids are logged and ignored.
            if (!splineAnimationMap.TryGetValue(id, out splineAnimation))
            {
                logger.Error("SplineAnimationManager does not contain a SplineAnimation with id '{0}'!", id);
                return;
            }

            // Remove it from the dictionary
            splineAnimationMap.Remove(id);

            // Dispose of it
            splineAnimation.Dispose();
        }
        #endregion

        #region Classes
        /// <summary>
        /// Holds one animation's points, spline and callbacks; currentPointIndex is the next
        /// waypoint whose point-reached callback is pending.
        /// </summary>
        public class SplineAnimation : IDisposable
        {
            #region Member Fields
            private string id;
            private float ratio;
            private float duration;
            private int currentPointIndex;
            private bool looping;

            private LTSpline ltSpline;
            private LTDescr ltDescr;
            private Vector3[] pts;

            private GameObject gameObject;

            private List<SplineAnimationPoint> splinePoints;
            private Action<Vector3> onUpdateCallback;
            private Action<SplineAnimationPoint> onPointReachedCallback;
            private Action onCompleteCallback;
            #endregion

            #region Constructor and Methods
            public SplineAnimation(string id, GameObject gameObject, List<SplineAnimationPoint> splinePoints, float duration, Action<Vector3> onUpdateCallback, Action<SplineAnimationPoint> onPointReachedCallback, Action onCompleteCallback)
            {
                // Assign fields
                this.id = id;
                this.gameObject = gameObject;
                // The caller's list is stored, not copied, so clearing it in Dispose also empties
                // the caller's list.
                this.splinePoints = splinePoints;
                this.duration = duration;
                this.onUpdateCallback = onUpdateCallback;
                this.onPointReachedCallback = onPointReachedCallback;
                this.onCompleteCallback = onCompleteCallback;

                // Parse all the points into a LTSpline object
                pts = new Vector3[splinePoints.Count];
                for (int i = 0; i < splinePoints.Count; ++i)
                {
                    // Only the positions go into the spline; the SplineAnimationPoint objects stay
                    // in splinePoints for the point-reached callback and are matched by index.
                    pts[i] = splinePoints[i].Point;
                }

                // Create a new LTSpline
                ltSpline = new LTSpline(pts);
            }

            public void Dispose()
            {
                // Cancel the LeanTween
                if (gameObject != null)
                {
                    // LeanTween.cancel with a GameObject cancels every tween on that object, not
                    // only this animation's.
                    LeanTween.cancel(gameObject);
                }

                // Dispose of the spline points
                if (splinePoints != null)
                {
                    splinePoints.Clear();
                }
            }

            public void Start(bool looping)
            {
                // Stop any active tweens
                Stop();

                // Do not proceed if we do not have a valid GameObject
                if (gameObject == null)
                {
                    return;
                }

                // Start a new LeanTween spline
                ltDescr = LeanTween.value(gameObject, 0f, 1f, duration).setOnUpdate(OnUpdate).setOnComplete(OnComplete).setEase(LeanTweenType.linear);

                // Loop if needed
                if (looping)
                {
                    // setLoopClamp restarts each pass at 0, and setOnCompleteOnRepeat makes
                    // OnComplete run after every pass so the waypoint index resets each loop.
                    ltDescr.setLoopClamp();
                    ltDescr.setOnCompleteOnRepeat(true);
                }
            }

            /// <summary>
            /// Resets progress so Position returns the point at ratio 0 and cancels tweens on the
            /// GameObject; Start calls this first so a restart does not leave the previous tween
            /// running.
            /// </summary>
            public void Stop()
            {
                // Reset current state
                currentPointIndex = 0;
                ratio = 0f;

                // Stop any active tweens
                if (gameObject != null)
                {
                    LeanTween.cancel(gameObject);
                }
            }
            #endregion

            #region Callbacks
            private void OnUpdate(float t)
            {
                // Update state
                ratio = t;

                // Invoke user delegate if we have one
                if (onUpdateCallback != null)
                {
                    onUpdateCallback(ltSpline.point(ratio));
                }

                // Check if we hit a spline point
                float ratioAtPoint = ltSpline.ratioAtPoint(ltSpline.pts[currentPointIndex]);
                if (ratio >= ratioAtPoint)
                {
                    // Get the right SplineAnimationPoint object
                    if (currentPointIndex >= 0 && currentPointIndex < splinePoints.Count)
                    {
                        SplineAnimationPoint splineAnimationPoint = splinePoints[currentPointIndex];

                        // Invoke user delegate if we have one
                        if (onPointReachedCallback != null)
                        {
                            onPointReachedCallback(splineAnimationPoint);
                        }
                    }

                    // Update state
                    ++currentPointIndex;

                    // Reset if needed
                    if (currentPointIndex >= ltSpline.pts.Length)
                    {
                        currentPointIndex = 0;
                    }
                }
            }

            /// <summary>
            /// Progress is reset before the callback runs, so the callback sees Ratio 0.
            /// </summary>
            private void OnComplete()
            {
                // Reset internal state
                currentPointIndex = 0;
                ratio = 0f;

                // Invoke user delegate if we have one
                if (onCompleteCallback != null)
                {
                    onCompleteCallback();
                }
            }
            #endregion

            #region Getters/Setters
            public string Id
            {
                get { return id; }
            }

            public Vector3 Position
            {
                // Evaluated on each read from the current ratio, so after Stop or OnComplete it is
                // the point at ratio 0.
                get { return ltSpline.point(ratio); }
            }

            public float Ratio
            {
                get { return ratio; }
            }

            public float Duration
            {
                get { return duration; }
            }

            public Vector3[] Points
            {
                get { return pts; }
            }
            #endregion
        }

        /// <summary>
        /// An immutable pair of an id and a position; the id lets onPointReachedCallback tell
        /// waypoints apart.
        /// </summary>
        public class SplineAnimationPoint
        {
            #region Member Fields
            private string id;
            private Vector3 point;
            #endregion

            #region Constructor
            public SplineAnimationPoint(string id, Vector3 point)
            {
                // Assign fields
                this.id = id;
                this.point = point;
            }
            #endregion

            #region Getters/Setters
            public string Id
            {
                get { return id; }
            }

            public Vector3 Point
            {
                get { return point; }
            }
            #endregion
        }
        #endregion
    }
}
