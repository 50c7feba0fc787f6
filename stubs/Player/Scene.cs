// Stand-in for the Unity player: finding scene objects by hierarchy path, listing the hierarchy and placing objects on screen.
using System;
using System.Collections.Generic;
using System.Text;
using NGUI.StandIn;
using UnityEngine;
using UnityEngine.StandIn;

namespace Player
{
    /// <summary>The scene as the player's commands see it.</summary>
    public static class Scene
    {
        /// <summary>
        /// The object at a path of names separated by "/" from a root, e.g. "UI Root/Camera/WorldUI/ShopButton". At each
        /// step a name matches an active child of that name, else the first active object of that name found below
        /// (depth-first), else an inactive child of that name; the first name is looked up among the roots, then below
        /// them. So "ShopButton" or "WorldUI/ShopButton" find the same object. Null (and the error) when a name is not found.
        /// </summary>
        public static GameObject Find(string path, out string error)
        {
            error = null;
            string[] names = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                error = "empty path";
                return null;
            }
            GameObject current = null;
            foreach (string name in names)
            {
                List<GameObject> level = current == null ? new List<GameObject>(Host.SceneRoots()) : Children(current);
                GameObject found = level.Find(go => go.name == name && go.activeInHierarchy)
                    ?? FindBelow(level, name)
                    ?? level.Find(go => go.name == name);
                if (found == null)
                {
                    error = "no object \"" + name + "\" " + (current == null ? "in the scene" : "below " + PathOf(current));
                    return null;
                }
                current = found;
            }
            return current;
        }

        /// <summary>The object's names from its root, joined by "/".</summary>
        public static string PathOf(GameObject go)
        {
            List<string> names = new List<string>();
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                names.Add(t.gameObject.name);
            }
            names.Reverse();
            return string.Join("/", names);
        }

        /// <summary>The active hierarchy under the object (all roots when null), one line per object, indented by depth:
        /// its name, its components but the Transform ("(off)" when disabled), the text of a label, and the texts its
        /// scripts' OnGUI drew in the last frame.</summary>
        public static string Tree(GameObject top)
        {
            StringBuilder sb = new StringBuilder();
            if (top != null)
            {
                if (!top.activeInHierarchy)
                {
                    sb.AppendLine(Describe(top) + " (inactive)");
                }
                else
                {
                    AppendTree(sb, top, 0);
                }
            }
            else
            {
                foreach (GameObject root in Host.SceneRoots())
                {
                    if (root.activeInHierarchy)
                    {
                        AppendTree(sb, root, 0);
                    }
                }
            }
            return sb.ToString().TrimEnd('\n', '\r');
        }

        /// <summary>The text shown by a label on the object (NGUI UILabel, TextMeshPro, uGUI Text), or null.</summary>
        public static string LabelText(GameObject go)
        {
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                return label.text;
            }
            TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
            if (tmp != null)
            {
                return tmp.text;
            }
            UnityEngine.UI.Text text = go.GetComponent<UnityEngine.UI.Text>();
            return text != null ? text.text : null;
        }

        /// <summary>
        /// Where a tap on the object lands on screen. An object on a layer that an NGUI
        /// event camera draws is placed as NGUI places it (its widget's center); any other object through the world camera, or
        /// through a camera drawn over it that draws and sees the object (CameraAbove)
        /// (its collider's center, else a child's collider's, else its renderer's, else its position). False with the reason
        /// when no camera sees it or the point is behind the camera or off the screen.
        /// </summary>
        public static bool TryGetScreenPoint(GameObject go, Camera worldCamera, out Vector2 point, out string error)
        {
            point = Vector2.zero;
            error = null;
            if (DrawnByUICamera(go.layer))
            {
                if (!NGUIHost.TryGetScreenPoint(go, out point))
                {
                    error = "no camera draws " + PathOf(go);
                    return false;
                }
            }
            else
            {
                Camera camera = CameraAbove(go, worldCamera) ?? worldCamera;
                if (camera == null)
                {
                    error = "there is no world camera";
                    return false;
                }
                Vector3 screen = camera.WorldToScreenPoint(WorldCenter(go));
                if (!camera.orthographic && screen.z <= 0f)
                {
                    error = PathOf(go) + " is behind the camera";
                    return false;
                }
                point = new Vector2(screen.x, screen.y);
            }
            if (point.x < 0f || point.y < 0f || point.x > Screen.width || point.y > Screen.height)
            {
                error = PathOf(go) + " is off the screen, at " + Format(point);
                return false;
            }
            return true;
        }

        /// <summary>A camera drawn over the world camera (greater depth, such as a minigame's own camera) that draws the
        /// object's layer and has it in its view: the object is seen, and touched, through that one.</summary>
        private static Camera CameraAbove(GameObject go, Camera worldCamera)
        {
            Camera[] cameras = Camera.allCameras;
            for (int i = cameras.Length - 1; i >= 0; i--)
            {
                Camera camera = cameras[i];
                if (camera == worldCamera || camera.GetComponent<UICamera>() != null || !camera.gameObject.activeInHierarchy
                    || (worldCamera != null && camera.depth <= worldCamera.depth) || (camera.cullingMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                Vector3 view = camera.WorldToViewportPoint(WorldCenter(go));
                if (view.z > 0f && view.x >= 0f && view.x <= 1f && view.y >= 0f && view.y <= 1f)
                {
                    return camera;
                }
            }
            return null;
        }

        /// <summary>What is under the screen point: the nearest collider through NGUI's event cameras (highest camera
        /// depth first), else through the world camera; null when nothing is there. (The game's own raycasts decide what a
        /// tap does; this only tells what lies there.)</summary>
        public static GameObject HitAt(Camera worldCamera, Vector2 point)
        {
            List<Camera> cameras = new List<Camera>();
            foreach (UICamera uc in UICamera.list)
            {
                Camera cam = uc != null ? uc.cachedCamera : null;
                if (cam != null && cam.enabled && uc.gameObject.activeInHierarchy)
                {
                    cameras.Add(cam);
                }
            }
            cameras.Sort((a, b) => b.depth.CompareTo(a.depth));
            if (worldCamera != null)
            {
                cameras.Add(worldCamera);
            }
            foreach (Camera camera in cameras)
            {
                RaycastHit hit;
                if (Physics.Raycast(camera.ScreenPointToRay(point), out hit, camera.farClipPlane - camera.nearClipPlane, camera.cullingMask))
                {
                    return hit.collider.gameObject;
                }
            }
            return null;
        }

        public static string Format(Vector2 point)
        {
            return "(" + Math.Round(point.x) + ", " + Math.Round(point.y) + ")";
        }

        private static List<GameObject> Children(GameObject go)
        {
            List<GameObject> children = new List<GameObject>();
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                children.Add(t.GetChild(i).gameObject);
            }
            return children;
        }

        // The first active object of that name below the given ones (not among them), depth-first.
        private static GameObject FindBelow(List<GameObject> level, string name)
        {
            foreach (GameObject go in level)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (GameObject child in Children(go))
                {
                    if (child.name == name && child.activeInHierarchy)
                    {
                        return child;
                    }
                    GameObject found = FindBelow(new List<GameObject> { child }, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static void AppendTree(StringBuilder sb, GameObject go, int depth)
        {
            sb.Append(' ', depth * 2).AppendLine(Describe(go));
            foreach (GameObject child in Children(go))
            {
                if (child.activeInHierarchy)
                {
                    AppendTree(sb, child, depth + 1);
                }
            }
        }

        private static string Describe(GameObject go)
        {
            StringBuilder sb = new StringBuilder(go.name);
            List<string> components = new List<string>();
            List<string> drawn = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c == null || c is Transform)
                {
                    continue;
                }
                Behaviour behaviour = c as Behaviour;
                Collider collider = c as Collider;
                bool off = (behaviour != null && !behaviour.enabled) || (collider != null && !collider.enabled);
                components.Add(c.GetType().Name + (off ? "(off)" : ""));
                drawn.AddRange(Host.DrawnTexts(c));
            }
            if (components.Count > 0)
            {
                sb.Append(" [").Append(string.Join(", ", components)).Append(']');
            }
            string text = LabelText(go);
            if (text != null)
            {
                sb.Append(' ').Append(Newtonsoft.Json.JsonConvert.ToString(text));
            }
            foreach (string shown in drawn)
            {
                sb.Append(' ').Append(Newtonsoft.Json.JsonConvert.ToString(shown));
            }
            return sb.ToString();
        }

        private static bool DrawnByUICamera(int layer)
        {
            foreach (UICamera uc in UICamera.list)
            {
                Camera cam = uc != null ? uc.cachedCamera : null;
                if (cam != null && cam.enabled && (cam.cullingMask & (1 << layer)) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static Vector3 WorldCenter(GameObject go)
        {
            Collider collider = go.GetComponent<Collider>();
            if (collider == null)
            {
                foreach (Collider c in go.GetComponentsInChildren<Collider>())
                {
                    if (c.enabled)
                    {
                        collider = c;
                        break;
                    }
                }
            }
            if (collider != null)
            {
                return collider.bounds.center;
            }
            Renderer renderer = go.GetComponent<Renderer>();
            if (renderer != null && renderer.bounds.size != Vector3.zero)
            {
                return renderer.bounds.center;
            }
            return go.transform.position;
        }
    }
}
