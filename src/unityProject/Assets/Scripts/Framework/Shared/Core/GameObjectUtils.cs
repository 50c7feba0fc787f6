using System;
using System.Collections.Generic;

using UnityEngine;

namespace Core
{
    /// <summary>
    /// Extends the GameObject to add some custom functionality useful for all Unity game objects
    /// </summary>
    public static class GameObjectUtils
    {
        /// <summary>
        /// Logging
        /// </summary>
        public static string LOG_CATEGORY = "Game Object Utils";

        /// <summary>
        /// Copies the Transform (Scale, Rotation, Position, Local Position)
        /// because NGUI wants to mess with these at different points in rendering.
        /// </summary>
        public static void CopyTransform(GameObject gameObject, Transform original)
        {
            // localPosition is written last, so it sets the final placement under this object's
            // own parent. The world position written just before is overridden whenever the two
            // parents differ.
            gameObject.transform.localScale = original.localScale;
            gameObject.transform.rotation = original.rotation;
            gameObject.transform.position = original.position;
            gameObject.transform.localPosition = original.localPosition; 
        }

        /// <summary>
        /// Copies the RectTransform (Scale, Rotation, Position, Size Delta)
        /// because NGUI wants to mess with these at different points in rendering.
        /// </summary>
        public static void CopyRectTransform(GameObject gameObject, RectTransform original)
        {
            // Only objects with a RectTransform are touched. For any other object this returns
            // silently.
            RectTransform RectTarget = (gameObject.transform as RectTransform);
            if (RectTarget == null)
                return;

            // World position is copied but not localPosition, so the target keeps its own parent
            // and lands at the original's world spot.
            RectTarget.localScale = original.localScale;
            RectTarget.rotation = original.rotation;
            RectTarget.position = original.position;

            RectTarget.sizeDelta = original.sizeDelta;
        }

        /// <summary>
        /// Resets the transform scale to 1,1,1, rotation to identity and position/localPosition to 0,0,0
        /// </summary>
        public static void ResetTransform(GameObject gameObject)
        {
            // Rotation is reset in world space. The final position is local zero because
            // localPosition is written after position.
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.rotation = Quaternion.identity;
            gameObject.transform.position = Vector3.zero;
            gameObject.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Bounds encapsulating a GameObject and all of its children based on their renderer's bounds.
        /// </summary>
        /// <param name="gameObject">Game Object we need bounds for</param>
        /// <param name="ignoreChildrenNames">List of GameObject names that we should not include in bounds calculation</param>
        public static Bounds GetObjectBounds(GameObject gameObject, Dictionary<string, bool> ignoreChildrenNames = null)
        {
            // This includes the root's own renderer and, by default, only renderers on active
            // objects.
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
                return new Bounds();

            if (renderers.Length == 1)
            {
                // Ignoring is by object name only. The dictionary's bool values are never read.
                if (ignoreChildrenNames != null && ignoreChildrenNames.ContainsKey(renderers[0].gameObject.name))
                    return new Bounds();

                return renderers[0].bounds;
            }
            
            Bounds bounds;

            // Seeding from an included renderer avoids starting at a zero-size box at the origin,
            // which Encapsulate would otherwise stretch to reach. Re-encapsulating the seed in the
            // loop adds nothing.
            if(gameObject.GetComponent<Renderer>() != null && (ignoreChildrenNames == null || !ignoreChildrenNames.ContainsKey(gameObject.name)))
                bounds = gameObject.GetComponent<Renderer>().bounds;
            else
                bounds = FirstIncludedBounds(renderers, ignoreChildrenNames);

            for (int iRenderer = 0; iRenderer < renderers.Length; ++iRenderer)
            {
                if (ignoreChildrenNames != null && ignoreChildrenNames.ContainsKey(renderers[iRenderer].gameObject.name))
                    continue;

                bounds.Encapsulate(renderers[iRenderer].bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Returns a zero-size box at the origin when every renderer is ignored, and
        /// GetObjectBounds then returns that box unchanged.
        /// </summary>
        private static Bounds FirstIncludedBounds(Renderer[] renderers, Dictionary<string, bool> ignoreChildrenNames)
        {
            foreach (Renderer renderer in renderers)
            {
                if (ignoreChildrenNames == null || !ignoreChildrenNames.ContainsKey(renderer.gameObject.name))
                    return renderer.bounds;
            }

            return new Bounds();
        }

        /// <summary>
        /// Bounds of a world describe the min x/y and max x/y. This function returns those bounds
        /// using the gameobject's layer camera which should be set with NGUIITools.AddChild(...) for a fresh
        /// new Game Object layered properly.
        /// </summary>
        /// <param name="gameObject">Has a proper layer set to it (NGUI game objects)</param>
        /// <param name="bounds">Local Bounds of the game object</param>
        public static Rect BoundsToScreenRect(GameObject gameObject, Bounds bounds)
        {
            // The camera is chosen by the object's layer, so the layer must already be set to the
            // UI layer.
            Camera UICamera = NGUITools.FindCameraForLayer(gameObject.layer);

            Vector3 topLeft = UICamera.WorldToScreenPoint(new Vector3(bounds.min.x, bounds.max.y, 0f));
            Vector3 bottomRight = UICamera.WorldToScreenPoint(new Vector3(bounds.max.x, bounds.min.y, 0f));

            // Screen y grows upward but Rect y grows downward, so y is flipped. For example, with
            // a 1080-pixel screen and topLeft.y of 800, rect y is 280 and height is topLeft.y
            // minus bottomRight.y.
            return new Rect(topLeft.x, Screen.height - topLeft.y, bottomRight.x - topLeft.x, topLeft.y - bottomRight.y);
        }

        /// <summary>
        /// Gets all the Components within the hierarchy even if persuing through multiple direct descendents.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <param name="components">Optional parameter to add them to, will continue to create a list or use provided list</param>
        /// <returns></returns>
        public static List<T> GetComponents<T>(GameObject root,  List<T> components = null) where T : UnityEngine.Component
        {
            // The same list is threaded through the recursion and results are appended to any list
            // passed in. Order is depth-first, parent before children.
            if (components == null)
                components = new List<T>();

            // add it if it's in the hierarchy
            T component = root.GetComponent<T>();
            // GetComponent returns at most one T per object, so a second T on the same object is
            // not collected.
            if (component != null)
                components.Add(component);
            
            // check children
            foreach (Transform t in root.transform)
                GetComponents(t.gameObject, components);

            return components;
        }

        /// <summary>
        /// Gets all of the GameObjects with a component within the hierarchy even if persuing through multiple direct descendents
        /// </summary>
        public static List<GameObject> GetObjectsWithComponents<T>(GameObject root, List<GameObject> objects = null) where T : UnityEngine.Component
        {
            if (objects == null)
                objects = new List<GameObject>();

            T component = root.GetComponent<T>();
            if (component != null)
                objects.Add(root);

            foreach (Transform t in root.transform)
                GetObjectsWithComponents<T>(t.gameObject, objects);

            return objects;
        }

        /// <summary>
        /// Gets all the Components within the hierarchy even if persuing through multiple direct descendents
        /// </summary>
        /// <param name="ignoreAsChildList">A list of GameObjects NOT to search children of</param>
        public static List<T> GetComponents<T>(GameObject root, List<GameObject> ignoreAsChildList, List<T> components = null) where T : UnityEngine.Component
        {
            if (components == null)
                components = new List<T>();

            // An object in this list is skipped together with its whole subtree, and its own
            // component is skipped too.
            if (ignoreAsChildList != null && ignoreAsChildList.Contains(root))
                return components;

            // add it if it's in the hierarchy
            T component = root.GetComponent<T>();
            if (component != null)
                components.Add(component);

            // check children
            foreach (Transform t in root.transform)
                GetComponents<T>(t.gameObject, ignoreAsChildList, components);

            return components;
        }

        /// <summary>
        /// Determines whether we root, or any of its descendents, have a component
        /// </summary>
        public static bool HasComponent<T>(GameObject root) where T : UnityEngine.Component
        {
            // add it if it's in the hierarchy
            T component = root.GetComponent<T>();
            // Returns on the first match without visiting the remaining children.
            if (component != null)
                return true;

            // check children because they may have it
            foreach (Transform t in root.transform)
                if (HasComponent<T>(t.gameObject))
                    return true;

            return false;
        }

        /// <summary>
        /// Checks parents for the desired components (ie - you want to see if a TweenGroup
        /// is some where in our parent hierarchy to determine how to alert them of changes)
        /// </summary>
        public static T GetComponentInAncestors<T>(this GameObject root) where T : Component
        {
            // Starts at the parent, so a component on root itself is never returned.
            Transform parentTransform = root.transform.parent;
            while (parentTransform != null)
            {
                T component = parentTransform.gameObject.GetComponent<T>();
                if (component != null)
                    return component;

                parentTransform = parentTransform.parent;
            }
            
            return null;
        }

        /// <summary>
        /// Search down all of our children for a component
        /// </summary>
        public static T GetComponentInDescendents<T>(this GameObject root) where T : Component
        {
            // Depth-first: each child is checked before its own subtree and before later siblings.
            // Root itself is excluded.
            foreach (Transform child in root.transform)
            {
                T component = child.gameObject.GetComponent<T>();
                if (component != null)
                    return component;

                component = GetComponentInDescendents<T>(child.gameObject);
                if (component != null)
                    return component;
            }

            return null;
        }

        /// <summary>
        /// Inspects only the direct children of this hierarchy to get their behavior. This is 
        /// to avoid calling scripts that initialize or get in our way in our tween implementations below us
        /// NOTE: This function will return an empty list if no direct child has the component
        /// </summary>
        public static List<T> GetComponentsInDirectChildren<T>(this GameObject root) where T : UnityEngine.Component
        {
            // Only one level deep. Grandchildren are not inspected.
            List<T> components = new List<T>();

            foreach (Transform child in root.transform)
            {
                T component = child.GetComponent<T>();
                if (component != null)
                    components.Add(component);
            }
            
            return components;
        }

        /// <summary>
        /// Recursively sets the layer the root and all children to the layer specified
        /// </summary>
        /// <param name="gameObject">The root game object</param>
        /// <param name="layer">The layer new to all children of the root game object</param>
        public static void SetLayerRecursive(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursive(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Detaches all the children and destroys them
        /// </summary>
        public static void DestroyAllChildren(GameObject gameObject)
        {
            // Children are copied out first because detaching them while enumerating the transform
            // would change the collection being walked.
            List<Transform> childTransforms = new List<Transform>();
            foreach (Transform child in gameObject.transform)
                childTransforms.Add(child);

            foreach(Transform child in childTransforms)
            {
                // Destroy is deferred to the end of the frame, so detaching makes the children
                // disappear from this hierarchy immediately.
                child.SetParent(null);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Given a parent RectTransform, parent the child to the RectTransform making it scale
        /// the exact size of the parent (stretched full size across the parent).
        /// </summary>
        public static void ParentStretchRectTransform(RectTransform parent, RectTransform child)
        {
            // worldPositionStays is false, so the child keeps its local values relative to the new
            // parent.
            child.SetParent(parent, false);
            child.localPosition = Vector3.zero;

            child.rotation = parent.rotation;
            child.localScale = parent.localScale;
            
            // Anchors spanning 0 to 1 with zero offsets make the child's rect match the parent's
            // rect exactly.
            child.anchorMin = Vector2.zero;
            child.anchorMax = Vector2.one;
            child.sizeDelta = Vector2.zero;
            child.offsetMin = Vector2.zero;
            child.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Given a source Transform, return the component T on the child at the specified slash (/) delimited path.
        /// Indexing into the path of relative siblings allows you to call this on any Transform and find its children.
        /// </summary>
        /// <param name="src">Source transform containing path as descendents</param>
        /// <param name="path">Path leading to [deep] descendent</param>
        /// <returns>Component at specified [deep] descendent location</returns>
        public static T FindChildComponent<T>(this Transform src, string path) where T : Component
        {
            // A null source or an empty path gives null rather than an exception.
            if (src == null || string.IsNullOrEmpty(path))
                return null;

            // The path is relative to src and uses slashes between names, for example
            // "Panel/Button".
            Transform src2 = src.Find(path);
            if (src2 == null)
                return null;

            return src2.GetComponent<T>();
        }

        /// <summary>
        /// Instantiate in Unity seems to want to default name you (Clone) - so just go ahead and remove it
        /// since we are instantiating from an original - 'Clone' is wrong for our terms
        /// </summary>
        public static T Instantiate<T>(T srcObject) where T : UnityEngine.Object
        {
            T newObject = UnityEngine.Object.Instantiate(srcObject) as T;
            if (newObject == null)
                return null;

            // Everything from "(Clone)" to the end is removed. For example, "Enemy(Clone)" becomes
            // "Enemy".
            int cloneIdx = newObject.name.IndexOf("(Clone)");
            if (cloneIdx != -1)
                newObject.name = newObject.name.Remove(cloneIdx);

            return newObject;
        }

        /// <summary>
        /// For some given component, instantiate their GameObject and return the component
        /// </summary>
        public static T InstantiateByComponent<T>(T srcComponent) where T : UnityEngine.MonoBehaviour
        {
            // This returns the first T found on the clone's root object.
            UnityEngine.GameObject go = GameObjectUtils.Instantiate(srcComponent.gameObject) as GameObject;
            return go.GetComponent<T>();
        }
    }
}
