// Stand-in for Unity's UnityEngine.Camera: perspective/orthographic projection between world, viewport and screen.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        [NonSerialized] private float aspectOverride;

        /// <summary>The enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                // Unity's Camera.main returns null when no enabled camera carries the MainCamera
                // tag; falling back to the first enabled camera (lowest depth, by allCameras)
                // happens only in this stub.
                return cameras.FirstOrDefault(c => c.gameObject.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        /// <summary>The camera being rendered: none, since nothing renders.</summary>
        public static Camera current => null;

        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray();

        public static int allCamerasCount => allCameras.Length;

        public float aspect
        {
            get { return aspectOverride > 0f ? aspectOverride : (float)pixelWidth / Math.Max(1, pixelHeight); }
            set { aspectOverride = value; }
        }

        public void ResetAspect()
        {
            aspectOverride = 0f;
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth => Math.Max(1, (int)Math.Round(pixelRect.width));

        public int pixelHeight => Math.Max(1, (int)Math.Round(pixelRect.height));

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    float w = orthographicSize * aspect, h = orthographicSize;
                    return FromRows(1f / w, 0f, 0f, 0f,
                                    0f, 1f / h, 0f, 0f,
                                    0f, 0f, -2f / (f - n), -(f + n) / (f - n),
                                    0f, 0f, 0f, 1f);
                }
                float c = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                return FromRows(c / aspect, 0f, 0f, 0f,
                                0f, c, 0f, 0f,
                                0f, 0f, -(f + n) / (f - n), -2f * f * n / (f - n),
                                0f, 0f, -1f, 0f);
            }
        }

        /// <summary>World to camera space, OpenGL style: the camera looks down -Z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 x = r * Vector3.right, y = r * Vector3.up, z = r * Vector3.forward, p = transform.position;
                return FromRows(x.x, x.y, x.z, -Vector3.Dot(x, p),
                                y.x, y.y, y.z, -Vector3.Dot(y, p),
                                -z.x, -z.y, -z.z, Vector3.Dot(z, p),
                                0f, 0f, 0f, 1f);
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 x = r * Vector3.right, y = r * Vector3.up, z = r * Vector3.forward, p = transform.position;
                return FromRows(x.x, y.x, -z.x, p.x,
                                x.y, y.y, -z.y, p.y,
                                x.z, y.z, -z.z, p.z,
                                0f, 0f, 0f, 1f);
            }
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render()
        {
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtentsAt(local.z);
            if (Math.Abs(half.x) < 1e-12f || Math.Abs(half.y) < 1e-12f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtentsAt(position.z);
            Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / Math.Max(1f, r.width), (position.y - r.y) / Math.Max(1f, r.height), position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, direction.normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Half the width and height of the view at a distance along the camera's forward axis.
        private Vector2 HalfExtentsAt(float distance)
        {
            if (orthographic)
            {
                return new Vector2(orthographicSize * aspect, orthographicSize);
            }
            float tan = (float)Math.Tan(fieldOfView * Math.PI / 360.0) * distance;
            return new Vector2(tan * aspect, tan);
        }

        private static Matrix4x4 FromRows(float m00, float m01, float m02, float m03,
                                          float m10, float m11, float m12, float m13,
                                          float m20, float m21, float m22, float m23,
                                          float m30, float m31, float m32, float m33)
        {
            return new Matrix4x4(new Vector4(m00, m10, m20, m30), new Vector4(m01, m11, m21, m31),
                                 new Vector4(m02, m12, m22, m32), new Vector4(m03, m13, m23, m33));
        }
    }
}
