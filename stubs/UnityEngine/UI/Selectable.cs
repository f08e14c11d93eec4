// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable, Button, Toggle, Slider, InputField, ScrollRect).
// They keep their values and raise their events; Engine.Click / Engine.Type drive them.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        // Interactable, and no CanvasGroup above says otherwise.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        internal void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        Graphic _graphic;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get => _graphic; set { _graphic = value; ShowGraphic(); } }

        public bool isOn { get => _isOn; set => Set(value, true); }

        void Set(bool value, bool sendCallback)
        {
            if (_isOn == value) return;
            _isOn = value;
            ShowGraphic();
            if (sendCallback) onValueChanged.Invoke(_isOn);
        }

        void ShowGraphic()
        {
            // The graphic switches at once (duration 0), where Unity's default fade transition
            // takes 0.1 seconds.
            if (_graphic != null) _graphic.CrossFadeAlpha(_isOn ? 1f : 0f, 0f, true);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0 }
        public class SliderEvent : UnityEvent<float> { }

        float _min, _max = 1f, _value;

        /// <summary>
        /// fillRect and handleRect are only stored and never moved when the value changes, unlike
        /// Unity, which sets their anchors from the normalized value.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => _min; set { if (_min == value) return; _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { if (_max == value) return; _max = value; Set(_value, true); } }
        public virtual float value { get => _value; set => Set(value, true); }

        float Clamp(float v)
        {
            return Mathf.Clamp(v, _min, _max);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Clamp(input);
            if (_value == v) return;
            _value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard = 0, Password = 7, Pin = 8 }
        public enum LineType { SingleLine = 0, MultiLineNewline = 2 }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        public class EndEditEvent : UnityEvent<string> { }

        string _text = "", _original = "";
        bool _focused;
        Text _textComponent;
        Graphic _placeholder;
        int _limit;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public EndEditEvent onEndEdit { get; set; } = new EndEditEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; } = ContentType.Standard;
        public LineType lineType { get; set; } = LineType.SingleLine;
        public bool readOnly { get; set; }
        public char asteriskChar { get; set; } = '*';
        public int caretPosition { get; set; }
        public bool wasCanceled { get; private set; }

        public int characterLimit
        {
            get => _limit;
            set { _limit = Mathf.Max(0, value); if (_limit > 0 && _text.Length > _limit) SetText(_text, true); }
        }
        public Text textComponent { get => _textComponent; set { _textComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => _placeholder; set { _placeholder = value; UpdateLabel(); } }
        public string text { get => _text; set => SetText(value, true); }

        /// <summary>
        /// No character validation runs here, unlike Unity, where a validated content type such as
        /// Pin drops characters it does not allow.
        /// </summary>
        void SetText(string value, bool sendCallback)
        {
            string v = value ?? "";
            if (lineType == LineType.SingleLine) v = v.Replace("\r", "").Replace("\n", "");
            if (_limit > 0 && v.Length > _limit) v = v.Substring(0, _limit);
            if (v == _text) return;
            _text = v;
            caretPosition = v.Length;
            UpdateLabel();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        // The text component shows the text (masked for passwords); the placeholder shows while it is empty.
        void UpdateLabel()
        {
            if (_textComponent != null)
                _textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin
                    ? new string(asteriskChar, _text.Length) : _text;
            if (_placeholder != null) _placeholder.enabled = _text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            _focused = true;
            wasCanceled = false;
            _original = _text;
            Select();
        }

        // Typed in by Engine.Type: the new text, then the end of the edit.
        internal void TypeIn(string value)
        {
            if (readOnly) return;
            SetText(value, true);
            _focused = false;
            onEndEdit.Invoke(_text);
        }

        // While focused: Enter submits and ends the edit, Escape restores the text and ends it.
        internal override void EngineUpdate()
        {
            if (!_focused) return;
            var kb = Keyboard.current;
            if (kb[Key.Escape].wasPressedThisFrame)
            {
                wasCanceled = true;
                SetText(_original, true);
                _focused = false;
                onEndEdit.Invoke(_text);
            }
            else if (lineType != LineType.MultiLineNewline && (kb[Key.Enter].wasPressedThisFrame || kb[Key.NumpadEnter].wasPressedThisFrame))
            {
                _focused = false;
                onSubmit.Invoke(_text);
                onEndEdit.Invoke(_text);
            }
        }
    }

    /// <summary>
    /// Its values are only stored: nothing moves content or applies velocity, unlike Unity, where
    /// ScrollRect moves content on drag and scroll input.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
    }
}
