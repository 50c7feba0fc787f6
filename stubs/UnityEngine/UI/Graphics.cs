// Stand-in for Unity UI's graphics (Graphic, Text, Image) and the canvas rebuild registry: values are kept, nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate
    {
        Prelayout = 0,
        Layout = 1,
        PostLayout = 2,
        PreRender = 3,
        LatePreRender = 4,
        MaxUpdateValue = 5
    }

    public interface ICanvasElement
    {
        Transform transform { get; }

        void Rebuild(CanvasUpdate executing);

        void LayoutComplete();

        void GraphicUpdateComplete();

        bool IsDestroyed();
    }

    /// <summary>Queues elements for layout and graphic rebuilds in Unity; nothing is laid out or drawn here, so nothing is queued.</summary>
    public static class CanvasUpdateRegistry
    {
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element)
        {
        }

        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) => true;

        public static void RegisterCanvasElementForGraphicRebuild(ICanvasElement element)
        {
        }

        public static bool TryRegisterCanvasElementForGraphicRebuild(ICanvasElement element) => true;

        public static void UnRegisterCanvasElementForRebuild(ICanvasElement element)
        {
        }

        public static bool IsRebuildingLayout() => false;

        public static bool IsRebuildingGraphics() => false;
    }

    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        [SerializeField] private Color m_Color = Color.white;

        public bool raycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            // Only stores the value, where Unity's setter also marks the vertices dirty so the
            // graphic is redrawn.
            set { m_Color = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// The dirty markers do nothing, whereas Unity's queue the graphic for a layout or graphic
        /// rebuild through CanvasUpdateRegistry.
        /// </summary>
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable = true;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool supportRichText = true;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Math.Max(0f, Math.Min(1f, value)); }
        }
    }
}
