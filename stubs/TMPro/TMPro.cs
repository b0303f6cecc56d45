// Stand-in for the TextMeshPro package (TMPro), which can't be had here without Unity: text components keep their text, nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = "";
        public virtual string text { get => _text; set => _text = value; }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        private string _text = "";
        public Graphic placeholder { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        /// <summary>
        /// Focus here means the EventSystem has this object selected, whereas TextMeshPro reports
        /// whether the field has been activated for typing.
        /// </summary>
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        // Losing the selection ends the edit, as in TextMeshPro.
        public override void OnDeselect(BaseEventData eventData) => onEndEdit.Invoke(text);
    }

    public class TMP_Dropdown : Selectable { }
}
