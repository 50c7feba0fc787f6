using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kitty.Fishing;
using Kitty.ScrollGame;
using gs;
using Object = UnityEngine.Object;
using gs.data;

namespace Kitty.Fishing.DevEditor
{
    /// <summary>
    /// Component that allows us to manage objects placed within a <see cref="FishingChunk"/> prefab.
    /// 
    /// Add the definitions of <see cref="CatchableView"/> and <see cref="ObstacleView"/> objects to the definition.
    /// </summary>
    [SelectionBase]
    public class DevChunk : MonoBehaviour
    {
        /// <summary>
        /// Scaled from Preview.ExtentDirection, with x replaced by the definition's Width. If it is
        /// unassigned, no preview scaling happens.
        /// </summary>
        [SerializeField]
        private Transform scaledPreviewObject;

        #region Public Events

        /// <summary>
        /// Invoked when something about the hierarchy of this <see cref="FishingChunk"/> is modified
        /// (i.e. a <see cref="CatchableView"/> or <see cref="ObstacleView"/> is added/removed)
        /// </summary>
        public event EventHandler<HierarchyModifiedEventArgs> HierarchyModified = delegate {};

        /// <summary>
        /// Invoked when properties of this <see cref="FishingChunk"/> are modified (i.e. moved in the editor)
        /// </summary>
        public event EventHandler PropertiesModified = delegate {};

        #endregion

        #region Public Properties

        /// <summary>
        /// Unique id used to identify this specific instance of this scroll game chunk.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// ExtentDirection serves as the preview object's scale and as the span of the gizmo lines
        /// drawn in OnDrawGizmos.
        /// </summary>
        [Serializable]
        public class PreviewParams
        {
            [SerializeField]
            private Vector3 extentDirection;

            public Vector3 ExtentDirection { get { return extentDirection; } }
        }
        
        /// <summary>
        /// This chunk's definition, which decides what <see cref="CatchableView"/> and <see cref="ObstacleView"/>
        /// objects to highlight in the hierarchy.
        /// </summary>
        public ChunkDef Definition { get { return definition; } set { definition = value; UpdatePreviewObject(); } }
        /// <summary>
        /// Assigning through Definition or Preview re-scales the preview object. Writing the
        /// backing fields directly does not.
        /// </summary>
        private ChunkDef definition;

        public PreviewParams Preview { get { return preview; } set { preview = value; UpdatePreviewObject(); } }
        private PreviewParams preview;

        #endregion

        #region Private: Highlighting Catchables & Obstacles

        /// <summary>
        /// The values set in this struct are in local-space
        /// </summary>
        private struct TrackedFields
        {
            /// <summary>
            /// Takes a snapshot of the local transform. Update compares the live transform against
            /// this snapshot to detect edits made in the editor.
            /// </summary>
            public TrackedFields(GameObject obj)
            :this()
            {
                Position = obj.transform.localPosition;
                Rotation = obj.transform.localRotation;
                Scale = obj.transform.localScale;
            }

            public Vector3 Position { get; set; }
            public Quaternion Rotation { get; set; }
            public Vector3 Scale { get; set; }

            /// <summary>
            /// Unity's == on Vector3 and Quaternion is approximate, so a change below its tolerance
            /// does not count as modified.
            /// </summary>
            public bool Modified(GameObject obj)
            {
                return obj.transform.localPosition != Position || obj.transform.localRotation != Rotation || obj.transform.localScale != Scale;
            }

            //Applies this struct's properties to the gameobject
            public void Apply(GameObject obj)
            {
                obj.transform.localPosition = Position;
                obj.transform.localRotation = Rotation;
                obj.transform.localScale = Scale;
            }
        }

        /// <summary>
        /// This is a struct, so list elements and Fields are copies. After changing one, write it
        /// back into the list or the change is lost.
        /// </summary>
        private struct TrackedObject<TObj, TDef>
        where TObj : Component
        {
            public TrackedObject(string id, TObj obj, TDef definition)
            :this()
            {
                Id = id;
                Obj = obj;
                Definition = definition;
                Fields = new TrackedFields(obj.gameObject);
            }

            public string Id { get; set; }
            public TObj Obj { get; set; }
            public TDef Definition { get; set; }
            public TrackedFields Fields { get; set; }
        }

        /// <summary>
        /// When raised from CheckForHierarchyChanges, every array is non-null and may be empty.
        /// </summary>
        public class HierarchyModifiedEventArgs : EventArgs
        {
            public HierarchyModifiedEventArgs(CatchableView[] newCatchables, CatchableDef[] removedCatchables, ObstacleView[] newObstacles, ObstacleDef[] removedObstacles)
            {
                NewCatchables = newCatchables;
                RemovedCatchables = removedCatchables;
                NewObstacles = newObstacles;
                RemovedObstacles = removedObstacles;
            }

            public CatchableView[] NewCatchables { get; set; }
            public CatchableDef[] RemovedCatchables { get; set; }

            public ObstacleView[] NewObstacles { get; set; }
            public ObstacleDef[] RemovedObstacles { get; set; }
        }

        private List<TrackedObject<CatchableView, CatchableDef>> trackedCatchables = new List<TrackedObject<CatchableView, CatchableDef>>();
        private List<TrackedObject<ObstacleView, ObstacleDef>> trackedObstacles = new List<TrackedObject<ObstacleView, ObstacleDef>>();

        /// <summary>
        /// Children whose name starts with "_" are skipped, so Clear and the cleanup in
        /// CheckForHierarchyChanges leave them alone.
        /// </summary>
        private IEnumerable<Transform> Children { get { return transform.Cast<Transform>().Where(x => !x.gameObject.name.StartsWith("_")); } }

        #endregion
        
        #region Public & Protected Methods

        #region Process Hierarchy Interface

        /// <summary>
        /// Removes all <see cref="CatchableView"/> & <see cref="ObstacleView"/> objects as children of this chunk.
        /// When adding updated <see cref="ChunkObjectView"/> instances of this chunk from a newly saved <see cref="ChunkDef"/>
        /// </summary>
        public void Clear()
        {
            trackedCatchables.Clear();
            trackedObstacles.Clear();

            // Snapshot the children before destroying any, so the enumeration does not run over a
            // transform that is being modified.
            var allChildren = Children.ToArray();
            foreach (var child in allChildren)
            {
                DestroyImmediate(child.gameObject);
            }
        }

        /// <summary>
        /// Track and setup the provided catchable.
        /// 
        /// Applies the definition's layout to the object if requested, otherwise copies the object's layout into the definition.
        /// </summary>
        public void TrackCatchable(string id, CatchableView catchable, CatchableDef definition, bool useDefinitionProperties)
        {
            // The snapshot includes the object's current scale. Catchable definitions store no
            // scale, so this scale is the one Update keeps restoring.
            var trackedCatchable = new TrackedObject<CatchableView, CatchableDef>(id, catchable, definition);
            if (useDefinitionProperties)
            {
                var fields = trackedCatchable.Fields;
                fields.Position = definition.Position;
                fields.Rotation = definition.Rotation;
                fields.Apply(catchable.gameObject);
                // Fields returns a copy, so the edited copy has to be assigned back.
                trackedCatchable.Fields = fields;
            }
            else
            {
                // The object's current layout becomes the definition's layout.
                definition.Position = trackedCatchable.Fields.Position;
                definition.Rotation = trackedCatchable.Fields.Rotation;
            }
            trackedCatchables.Add(trackedCatchable);
        }

        /// <summary>
        /// Track and setup the provided obstacle.
        /// 
        /// Applies the definition's layout to the object if requested, otherwise copies the object's layout into the definition.
        /// </summary>
        public void TrackObstacle(string id, ObstacleView obstacle, ObstacleDef definition, bool useDefinitionProperties)
        {
            var trackedObstacle = new TrackedObject<ObstacleView, ObstacleDef>(id, obstacle, definition);
            if (useDefinitionProperties)
            {
                var fields = trackedObstacle.Fields;
                fields.Position = definition.Position;
                fields.Rotation = definition.Rotation;
                fields.Scale = definition.Scale;
                fields.Apply(obstacle.gameObject);
                trackedObstacle.Fields = fields;
            }
            else
            {
                definition.Position = trackedObstacle.Fields.Position;
                definition.Rotation = trackedObstacle.Fields.Rotation;
                definition.Scale = trackedObstacle.Fields.Scale;
            }
            trackedObstacles.Add(trackedObstacle);
        }

        #endregion

        #region Enforce Chunk Layout

        public void UpdatePreviewObject()
        {
            if (scaledPreviewObject != null)
            {
                // Example: extent (0, 10, 0) with Width 4 gives scale (4, 10, 0). With no preview,
                // only x is set and y and z stay 0.
                var scale = Vector3.zero;

                if (preview != null)
                {
                    scale = preview.ExtentDirection;
                }
                if (definition != null)
                {
                    scale.x = definition.Width;
                }

                scaledPreviewObject.localScale = scale;
            }
        }

        #endregion

        /// <summary>
        /// Detects tracked <see cref="CatchableView"/> & <see cref="ObstacleView"/> instances that were moved,
        /// copies their layout into their definitions and raises <see cref="PropertiesModified"/>.
        /// </summary>
        public void Update()
        {
            // PropertiesModified is raised at most once per call, however many objects moved.
            bool modified = false;

            for (int i = 0; i < trackedCatchables.Count; i++)
            {
                var trackedCatchable = trackedCatchables[i];
                // Destroyed objects are skipped here. HandleRemoved drops them from tracking
                // later.
                if (trackedCatchable.Obj != null)
                {
                    var fields = trackedCatchable.Fields;
                    if (fields.Modified(trackedCatchable.Obj.gameObject))
                    {
                        trackedCatchable.Definition.Position = trackedCatchable.Obj.transform.localPosition;
                        trackedCatchable.Definition.Rotation = trackedCatchable.Obj.transform.localRotation;
                        // Catchables have no scale in their definition, so a scale edit is undone
                        // while position and rotation are kept.
                        trackedCatchable.Obj.transform.localScale = trackedCatchable.Fields.Scale;
                        // Re-snapshot so the same edit is not reported again on the next call.
                        trackedCatchable.Fields = new TrackedFields(trackedCatchable.Obj.gameObject);
                        // Write the struct copy back, otherwise the old snapshot would keep
                        // triggering.
                        trackedCatchables[i] = trackedCatchable;

                        modified = true;
                    }
                }
            }

            for (int i = 0; i < trackedObstacles.Count; i++)
            {
                var trackedObstacle = trackedObstacles[i];
                if (trackedObstacle.Obj != null)
                {
                    var fields = trackedObstacle.Fields;
                    if (fields.Modified(trackedObstacle.Obj.gameObject))
                    {
                        trackedObstacle.Definition.Position = trackedObstacle.Obj.transform.localPosition;
                        trackedObstacle.Definition.Rotation = trackedObstacle.Obj.transform.localRotation;
                        trackedObstacle.Definition.Scale = trackedObstacle.Obj.transform.localScale;
                        trackedObstacle.Fields = new TrackedFields(trackedObstacle.Obj.gameObject);
                        trackedObstacles[i] = trackedObstacle;
                        
                        modified = true;
                    }
                }
            }

            if (modified)
            {
                PropertiesModified.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Applies the layout stored in each tracked object's definition to the object.
        /// </summary>
        public void UpdateTrackedObjects()
        {
            // Obj is used without a null check, so every tracked object must still exist when this
            // is called.
            for (int i = 0; i < trackedCatchables.Count; i++)
            {
                var trackedCatchable = trackedCatchables[i];
                var fields = trackedCatchable.Fields;
                fields.Position = trackedCatchable.Definition.Position;
                fields.Rotation = trackedCatchable.Definition.Rotation;
                fields.Apply(trackedCatchable.Obj.gameObject);
                trackedCatchable.Fields = fields;
                trackedCatchables[i] = trackedCatchable;
            }

            for (int i = 0; i < trackedObstacles.Count; i++)
            {
                var trackedObstacle = trackedObstacles[i];
                var fields = trackedObstacle.Fields;
                fields.Position = trackedObstacle.Definition.Position;
                fields.Rotation = trackedObstacle.Definition.Rotation;
                fields.Scale = trackedObstacle.Definition.Scale;
                fields.Apply(trackedObstacle.Obj.gameObject);
                trackedObstacle.Fields = fields;
                trackedObstacles[i] = trackedObstacle;
            }
        }

        /// <summary>
        /// Should be called before saving the chunk, this determines if any objects were added or deleted since the last save so we can update the <see cref="Definition"/>.
        /// </summary>
        public void CheckForHierarchyChanges()
        {
            //Nothing to check if this chunk itself was destroyed
            if (gameObject == null || transform == null)
            {
                return;
            }

            // The list is only allocated when there is something to destroy.
            List<Transform> untrackedChildren = null;

            foreach (var matchedChild in Children)
            {
                var foundCatchable = matchedChild.GetComponent<CatchableView>();
                var foundObstacle = matchedChild.GetComponent<ObstacleView>();

                // Non-underscore children that have neither a CatchableView nor an ObstacleView
                // are deleted outright.
                if (foundCatchable == null && foundObstacle == null)
                {
                    if (untrackedChildren == null)
                    {
                        untrackedChildren = new List<Transform>();
                    }
                    untrackedChildren.Add(matchedChild);
                }
            }

            if (untrackedChildren != null)
            {
                // Destruction is deferred until enumeration of Children has finished, because
                // Children reads the live transform.
                foreach (var matchedChild in untrackedChildren)
                {
                    DestroyImmediate(matchedChild.gameObject);
                }
            }

            //Determine if anything was added to the chunk
            CatchableView[] addedCatchables = GetNewUntracked<CatchableView, CatchableDef>(trackedCatchables);
            // Requires definition to be non-null. HandleRemoved edits the dictionary and then
            // reassigns it through the property setter.
            CatchableDef[] removedCatchables = HandleRemoved<CatchableView, CatchableDef>(trackedCatchables, definition.Catchables, x => definition.Catchables = x);

            ObstacleView[] addedObstacles = GetNewUntracked<ObstacleView, ObstacleDef>(trackedObstacles);
            ObstacleDef[] removedObstacles = HandleRemoved<ObstacleView, ObstacleDef>(trackedObstacles, definition.Obstacles, x => definition.Obstacles = x);

            // The event fires only when something was added or removed.
            if (addedCatchables.Length > 0 || removedCatchables.Length > 0
            || addedObstacles.Length > 0 || removedObstacles.Length > 0)
            {
                HierarchyModified.Invoke(this, new HierarchyModifiedEventArgs(addedCatchables, removedCatchables, addedObstacles, removedObstacles));
            }
        }

        #endregion
        
        #region Private & Protected Methods

        /// <summary>
        /// This scans every direct child, including "_" ones, unlike Children. The returned views
        /// are not added to tracking here.
        /// </summary>
        private TObj[] GetNewUntracked<TObj, TDef>(List<TrackedObject<TObj, TDef>> currentTracked)
        where TObj : Component
        {
            return transform.Cast<Transform>().Select(x => x.GetComponent<TObj>())
            .Where(x => x != null && currentTracked.All(tracked => tracked.Obj != x)).ToArray();
        }

        //Determines what objects were untracked and remove them from the source & return them
        private TDef[] HandleRemoved<TObj, TDef>(List<TrackedObject<TObj, TDef>> currentTracked, IDictionary<string, TDef> source, Action<IDictionary<string, TDef>> saveFunc)
        where TObj : Component
        where TDef : ChunkObjectDef
        {
            // Unity's == reports destroyed objects as null. The snapshot is taken before
            // RemoveAll, because the returned definitions come from it.
            var destroyedTracked = currentTracked
            .Where(x => x.Obj == null).ToArray();

            //Remove the destroyed catchables from the definition we're saving
            foreach (var tracked in destroyedTracked)
            {
                // An id that is not in the source dictionary is skipped, not treated as an error.
                if (source.ContainsKey(tracked.Id))
                {
                    source.Remove(tracked.Id);
                }
            }
            // Reassigns the dictionary through the caller's setter even when nothing was removed.
            saveFunc(source);

            //Forget the destroyed catchables
            currentTracked.RemoveAll(x => x.Obj == null);

            // Returns the definitions of destroyed objects, or an empty array when there are none.
            return destroyedTracked.Select(x => x.Definition).ToArray();
        }

        private void Awake()
        {
            // Outside the editor this component removes itself. The GameObject stays; only the
            // component is destroyed.
            if (Application.isPlaying)
            {
                gs.LoggerFactory.GetLogger<DevChunk>().Error("DevChunk instance found where it shouldn't be");
                Destroy(this);
            }
        }

        private void OnDrawGizmos()
        {
            if (definition != null && preview != null)
            {
                // Draws two lines at x = ±Width/2 around the chunk, each spanning ExtentDirection
                // centred on the chunk. Example: Width 4 and extent (0, 10, 0) give lines from
                // (±2, -5, 0) to (±2, 5, 0) relative to the position.
                float halfWidth = 0.5f * definition.Width;

                var halfScale = 0.5f * preview.ExtentDirection;
                var beforeCenter = halfScale * -1f;

                Gizmos.DrawLine(transform.position + new Vector3(-halfWidth, 0f, 0f) + beforeCenter, transform.position + new Vector3(-halfWidth, 0f, 0f) + halfScale);
                Gizmos.DrawLine(transform.position + new Vector3(halfWidth, 0f, 0f) + beforeCenter, transform.position + new Vector3(halfWidth, 0f, 0f) + halfScale);
            }
        }
        #endregion
    }
}
