// Stand-in for UnityEngine.UI selectables (Selectable, Button, Toggle and its group, Slider, InputField): state and events, driven by pointer calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default,
        NumberPad = 4
    }
}

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    disabledColor = new Color32(200, 200, 200, 128)
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Disabled
        }

        bool interact = true;
        bool pointerInside;
        bool pointerDown;
        bool hasSelection;

        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;

        public bool interactable
        {
            get { return interact; }
            set
            {
                if (interact == value)
                    return;
                interact = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                DoStateTransition(currentSelectionState, false);
            }
        }

        // A parent CanvasGroup that is not interactable blocks the control, as in the engine.
        public virtual bool IsInteractable()
        {
            if (!interact)
                return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
            {
                if (!g.interactable)
                    return false;
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (pointerDown)
                    return SelectionState.Pressed;
                if (hasSelection || pointerInside)
                    return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            if (targetGraphic == null)
                targetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                hasSelection = true;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            pointerInside = pointerDown = hasSelection = false;
            DoStateTransition(currentSelectionState, true);
        }

        // Graphics keep state only, so the tint is stored as the target graphic's color.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition != Transition.ColorTint || targetGraphic == null)
                return;
            Color c = state == SelectionState.Pressed ? colors.pressedColor : state == SelectionState.Highlighted ? colors.highlightedColor : state == SelectionState.Disabled ? colors.disabledColor : colors.normalColor;
            targetGraphic.color = c;
        }

        void Evaluate()
        {
            if (IsActive())
                DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            pointerDown = true;
            Evaluate();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            pointerDown = false;
            Evaluate();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            pointerInside = true;
            Evaluate();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            pointerInside = false;
            Evaluate();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            Evaluate();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            Evaluate();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        /// <summary>
        /// Nothing in this stub invokes onClick when the button is pressed. Unity's Button
        /// implements IPointerClickHandler and ISubmitHandler and raises onClick from them.
        /// </summary>
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;

        /// <summary>
        /// Pointer clicks do not flip isOn in this stub. Unity's Toggle switches it on click and on
        /// submit.
        /// </summary>
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                // One toggle of a group is on at a time: turning one on turns the group's other shown ones off.
                if (value && group != null)
                    foreach (Toggle other in Object.FindObjectsOfType<Toggle>())
                        if (other != this && other.group == group)
                            other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        float val;

        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return val; }
            set
            {
                // The range is fixed to 0 to 1 in this stub, and pointer drags do not move the
                // value. Unity clamps to minValue and maxValue, which default to 0 and 1.
                float v = Mathf.Clamp01(value);
                if (v == val)
                    return;
                val = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType
        {
            Standard,
            IntegerNumber = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        string content = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnValidateInput onValidateInput;
        public ContentType contentType;
        public TouchScreenKeyboardType keyboardType;

        // Like the engine's setter: each character passes the validator (the content type's or
        // onValidateInput).
        public string text
        {
            get { return content; }
            set
            {
                string result = value ?? "";
                if (onValidateInput != null || contentType == ContentType.IntegerNumber)
                {
                    result = "";
                    foreach (char ch in value ?? "")
                    {
                        char c = onValidateInput != null ? onValidateInput(result, result.Length, ch) : ValidateInteger(result, ch);
                        if (c != 0)
                            result += c;
                    }
                }
                if (result == content)
                    return;
                content = result;
                onValueChanged.Invoke(content);
            }
        }

        static char ValidateInteger(string text, char ch)
        {
            return char.IsDigit(ch) || (ch == '-' && text.Length == 0) ? ch : '\0';
        }
    }
}
