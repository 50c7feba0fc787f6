// Stand-in for TextMeshPro's TextContainer (TMPro): the rectangle a TextMeshPro text is laid out in; it keeps its size.
using UnityEngine;

namespace TMPro
{
    public class TextContainer : MonoBehaviour
    {
        [SerializeField] private float m_width = 20f;
        [SerializeField] private float m_height = 5f;

        public float width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public float height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public Vector2 size
        {
            get { return new Vector2(m_width, m_height); }
            set
            {
                m_width = value.x;
                m_height = value.y;
            }
        }
    }
}
