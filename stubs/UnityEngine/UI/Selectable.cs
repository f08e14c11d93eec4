// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable, Button, Toggle, Slider, InputField, ScrollRect).
// They keep their values and raise their events; Engine.Click / Engine.Type drive them.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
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

    public class ToggleGroup : UIBehaviour
    {
        readonly List<Toggle> _toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void Register(Toggle t) { if (!_toggles.Contains(t)) _toggles.Add(t); }
        internal void Unregister(Toggle t) => _toggles.Remove(t);
        public bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);
        internal bool AnyOtherOn(Toggle t) => _toggles.Exists(o => o != t && o.isOn);
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            foreach (var t in _toggles.ToArray())
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            allowSwitchOff = old;
        }
        internal void NotifyToggleOn(Toggle on, bool sendCallback)
        {
            foreach (var t in _toggles.ToArray())
                if (t != on && t.isOn)
                {
                    if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
                }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        ToggleGroup _group;
        Graphic _graphic;

        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get => _graphic; set { _graphic = value; ShowGraphic(); } }

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group != null) _group.Unregister(this);
                _group = value;
                if (_group != null) { _group.Register(this); if (_isOn) _group.NotifyToggleOn(this, true); }
            }
        }

        public bool isOn { get => _isOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool sendCallback)
        {
            if (_isOn == value) return;
            // In a group that may not be switched off, the toggle that is on stays on.
            if (!value && _group != null && !_group.allowSwitchOff && _group.isActiveAndEnabled && !_group.AnyOtherOn(this)) return;
            _isOn = value;
            if (_isOn && _group != null && _group.isActiveAndEnabled) _group.NotifyToggleOn(this, sendCallback);
            ShowGraphic();
            if (sendCallback) onValueChanged.Invoke(_isOn);
        }

        void ShowGraphic()
        {
            if (_graphic != null) _graphic.CrossFadeAlpha(_isOn ? 1f : 0f, 0f, true);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        public class SliderEvent : UnityEvent<float> { }

        float _min, _max = 1f, _value;
        bool _whole;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; } = Direction.LeftToRight;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => _min; set { if (_min == value) return; _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { if (_max == value) return; _max = value; Set(_value, true); } }
        public bool wholeNumbers { get => _whole; set { if (_whole == value) return; _whole = value; Set(_value, true); } }
        public virtual float value { get => _whole ? Mathf.Round(_value) : _value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(_min, _max) ? 0f : Mathf.InverseLerp(_min, _max, value);
            set => this.value = Mathf.Lerp(_min, _max, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        float Clamp(float v)
        {
            v = Mathf.Clamp(v, _min, _max);
            return _whole ? Mathf.Round(v) : v;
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
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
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
        public InputType inputType { get; set; } = InputType.Standard;
        public CharacterValidation characterValidation { get; set; } = CharacterValidation.None;
        public bool readOnly { get; set; }
        public char asteriskChar { get; set; } = '*';
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public int caretPosition { get; set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public bool isFocused => _focused && isActiveAndEnabled;
        public bool wasCanceled { get; private set; }

        public int characterLimit
        {
            get => _limit;
            set { _limit = Mathf.Max(0, value); if (_limit > 0 && _text.Length > _limit) SetText(_text, true); }
        }
        public Text textComponent { get => _textComponent; set { _textComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => _placeholder; set { _placeholder = value; UpdateLabel(); } }
        public string text { get => _text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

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

        public void DeactivateInputField()
        {
            if (!_focused) return;
            _focused = false;
            onEndEdit.Invoke(_text);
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

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 _normalized = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get => _normalized;
            set { if (_normalized == value) return; _normalized = value; onValueChanged.Invoke(value); }
        }
        public float horizontalNormalizedPosition
        {
            get => _normalized.x;
            set => normalizedPosition = new Vector2(value, _normalized.y);
        }
        public float verticalNormalizedPosition
        {
            get => _normalized.y;
            set => normalizedPosition = new Vector2(_normalized.x, value);
        }
        public void StopMovement() => velocity = Vector2.zero;
    }
}
