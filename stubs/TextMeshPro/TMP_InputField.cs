// Stand-in for TextMeshPro's input field (TMPro.TMP_InputField): the text, its limit and events, shown by its text component.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;

        /// <summary>The text component that shows the text.</summary>
        public TMP_Text textComponent;
        public Graphic placeholder;
        /// <summary>Longest allowed text; 0 means no limit.</summary>
        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();

        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                string clipped = value ?? string.Empty;
                if (characterLimit > 0 && clipped.Length > characterLimit)
                {
                    clipped = clipped.Substring(0, characterLimit);
                }
                if (clipped == m_Text)
                {
                    return;
                }
                m_Text = clipped;
                if (textComponent != null)
                {
                    textComponent.text = m_Text;
                }
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Starts editing (on a device this opens the keyboard).</summary>
        public void ActivateInputField()
        {
            isFocused = true;
        }

        /// <summary>Ends editing: onEndEdit hears the text if the field was being edited.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
