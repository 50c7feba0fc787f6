// Stand-in for NGUI's NGUITools: helpers for children, components, activity, destruction and cameras.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// The component of type T that a stored reference names (the component itself, or that component of the referenced
    /// object). Optional references are stored as Object fields because the engine stand-in gives unset serialized
    /// fields of a component or GameObject type a blank placeholder child; an unset Object field stays null.
    /// </summary>
    internal static T ComponentOf<T>(Object obj) where T : Component
    {
        if (obj == null)
        {
            return null;
        }
        if (obj is T comp)
        {
            return comp;
        }
        GameObject go = GameObjectOf(obj);
        return go != null ? go.GetComponent<T>() : null;
    }

    internal static GameObject GameObjectOf(Object obj)
    {
        if (obj == null)
        {
            return null;
        }
        return obj is GameObject go ? go : obj is Component c ? c.gameObject : null;
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Instantiates the prefab under parent with an identity local transform and the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }

    /// <summary>Destroys at the end of the frame; a game object leaves its parent at once, so layouts no longer count it.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }
        if (obj is Transform t)
        {
            obj = t.gameObject;
        }
        if (obj is GameObject go)
        {
            go.transform.SetParent(null, true);
        }
        Object.Destroy(obj);
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0)
        {
            Destroy(t.GetChild(0).gameObject);
        }
    }

    /// <summary>The component on the object or its nearest ancestor, active or not.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }

    /// <summary>The camera that draws the layer: an event camera first, then the main camera, then any enabled camera.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uc in UICamera.list)
        {
            Camera cam = uc.cachedCamera;
            if (cam != null && (cam.cullingMask & mask) != 0)
            {
                return cam;
            }
        }
        Camera main = Camera.main;
        if (main != null && (main.cullingMask & mask) != 0)
        {
            return main;
        }
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & mask) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    /// <summary>Adds (or fits) a box collider around the object's widgets, so that the UI camera can hit it.</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        if (go == null)
        {
            return null;
        }
        BoxCollider box = go.AddMissingComponent<BoxCollider>();
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
        box.isTrigger = true;
        box.center = b.center;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
        return box;
    }

    /// <summary>The corners of the camera's view (bottom-left, top-left, top-right, bottom-right) halfway between its clip planes.</summary>
    public static Vector3[] GetWorldCorners(Camera cam)
    {
        return GetWorldCorners(cam, Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f));
    }

    public static Vector3[] GetWorldCorners(Camera cam, float depth)
    {
        return new[]
        {
            cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
            cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
            cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
            cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth))
        };
    }

    /// <summary>Midpoints of the camera view's left, top, right and bottom edges in relativeTo's space.</summary>
    public static Vector3[] GetSides(Camera cam, Transform relativeTo)
    {
        float depth = relativeTo != null ? cam.WorldToViewportPoint(relativeTo.position).z : Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
        Vector3[] c = GetWorldCorners(cam, depth);
        Vector3[] sides = { Vector3.Lerp(c[0], c[1], 0.5f), Vector3.Lerp(c[1], c[2], 0.5f), Vector3.Lerp(c[2], c[3], 0.5f), Vector3.Lerp(c[3], c[0], 0.5f) };
        for (int i = 0; relativeTo != null && i < 4; ++i)
        {
            sides[i] = relativeTo.InverseTransformPoint(sides[i]);
        }
        return sides;
    }

    /// <summary>Makes the camera draw only into the screen rectangle that the widget covers (seen through its UI camera).</summary>
    public static void SetCameraViewportToWidgetBounds(UIWidget widget, Camera camera)
    {
        Camera uiCam = FindCameraForLayer(widget.gameObject.layer);
        if (uiCam == null || camera == null)
        {
            return;
        }
        Vector3[] c = widget.worldCorners;
        Vector3 min = uiCam.WorldToViewportPoint(c[0]);
        Vector3 max = uiCam.WorldToViewportPoint(c[2]);
        camera.rect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
}
