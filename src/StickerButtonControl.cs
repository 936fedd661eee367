/*
 * Drives an on-screen virtual joystick for one StickerType and turns pointer presses and drags
 * into a direction that it passes to InGameInput.SetStick. Awake finds the base ring and the
 * pointer knob. Start sizes and places the base and binds three model fields (enabled, visible and
 * guide) whose names are built from the type's number. The pointer handlers and UpdatePosition
 * keep baseScreenPoint and pointerScreenPoint in screen pixels and convert them to world positions
 * through the main camera. While a guide direction is set and the stick is idle, Update animates
 * the knob along that direction as a hint. Melee skips dragging and reports up while pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class StickerButtonControl : InGameButtonControl
    {
        public StickerType Type;

        GameObject finger;

        protected virtual string Dataname
        {
            get
            {
                return GetDataname(Type);
            }
        }

        public static string GetEnabledDataname(StickerType type)
        {
            return GetDataname(type) + "_enabled";
        }

        public static string GetVisibleDataname(StickerType type)
        {
            return GetDataname(type) + "_visible";
        }

        public static string GetGuideDataname(StickerType type)
        {
            return GetDataname(type) + "_guide";
        }

        /// <summary>
        /// Keys are "sticker_dataname_" plus the enum's integer value, so a type with value 2 uses
        /// "sticker_dataname_2", "sticker_dataname_2_enabled" and so on.
        /// </summary>
        protected static string GetDataname(StickerType type)
        {
            return "sticker_dataname_" + (int)type;
        }

        Vector2 ToScreenPoint(Vector3 position)
        {
            return Camera.main.WorldToScreenPoint(position);
        }

        RectTransform stickBase;
        RectTransform stickPointer;

        Image centerImage;

        float ControlScale
        {
            get
            {
                var scale = 1.0f;

                // Screens reporting under 160 dpi get controls at 70%. This factor also feeds
                // placement and the guide animation.
                if (Screen.dpi < 160)
                {
                    scale = 0.7f;
                }

                return scale;
            }
        }

        float StickSize
        {
            get
            {
                // Grenade and Melee use fixed sizes. Other types scale with ControlScale, giving
                // 210 on a low-dpi screen.
                switch (Type)
                {
                    case StickerType.Grenade:
                        return 150f;
                    case StickerType.Melee:
                        return 200f;
                    default:
                        return 300f * ControlScale;
                }
            }
        }

        GuideDirectionEnum guideDirection;

        bool staticStick;
        bool floatingStick;

        void Awake()
        {
            staticStick = Options.StaticSticks;
            floatingStick = Options.FloatingSticks;

            // The base defaults to this transform but switches to a child named "round" if one
            // exists. The knob must be a child "center" of the base, and its Image is the one that
            // gets tinted.
            stickBase = transform as RectTransform;
            var roundTransform = transform.FindChild("round");
            if (roundTransform != null)
                stickBase = roundTransform as RectTransform;
            stickPointer = stickBase.FindChild("center") as RectTransform;

            var fingerTransform = stickPointer.FindChild("finger");
            if (fingerTransform != null)
                finger = fingerTransform.gameObject;
            centerImage = stickPointer.GetComponent<Image>();
        }

        Vector2 baseScreenPoint = Vector2.zero;
        Vector2 pointerScreenPoint = Vector2.zero;

        /// <summary>
        /// placementUnit is 22% of screen height times ControlScale; e.g. 1080 high at scale 1 gives about
        /// 237.6, so the moving stick sits at (285, 237.6). A type outside these cases keeps the
        /// previous point.
        /// </summary>
        void SetDefaultBaseScreenPos()
        {
            var placementUnit = Screen.height * 0.22f * ControlScale;

            switch (Type)
            {
                case StickerType.Moving:
                    baseScreenPoint = new Vector2(placementUnit * 1.20f, placementUnit);
                    break;
                case StickerType.Shooting:
                    baseScreenPoint = new Vector2(Screen.width - placementUnit * 1.20f, placementUnit);
                    break;
                case StickerType.Grenade:
                    baseScreenPoint = new Vector2(Screen.width - placementUnit * 1.20f, placementUnit * 2.5f);
                    break;
                case StickerType.Melee:
                    baseScreenPoint = new Vector2(Screen.width - placementUnit * 0.50f, placementUnit * 1.8f);
                    break;
            }
        }

        protected virtual void Start()
        {
            stickBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, StickSize);
            stickBase.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StickSize);

            SetDefaultBaseScreenPos();
            // The base keeps its parent's z so the stick stays on the canvas plane while x and y
            // come from the screen point.
            var position = Camera.main.ScreenToWorldPoint(baseScreenPoint);
            stickBase.position = new Vector3(position.x, position.y, stickBase.parent.transform.position.z);

            // A static stick is shown at once and reset through OnPointerUp(null). That measures
            // the offset at the base itself, so it reports a zero direction with state false and
            // centres the knob.
            if (staticStick)
            {
                Show();
                OnPointerUp(null);
            }

            // The knob point starts at the base, so guide offsets in Update measure from there.
            pointerScreenPoint = baseScreenPoint;

            // Visibility changes reuse OnEnabledChange because it reads both fields. The direct
            // call applies the starting values, and both fields default to true when unset.
            BindChangeField(GetEnabledDataname(Type), OnEnabledChange);
            BindChangeField(GetVisibleDataname(Type), OnEnabledChange);
            BindChangeField(GetGuideDataname(Type), OnGuideChange);
            OnEnabledChange();
        }

        void OnGuideChange()
        {
            // A missing guide key yields None, which hides the finger. Any other direction shows
            // the stick, and Show still refuses while inactive.
            guideDirection = Model.Get<GuideDirectionEnum>(GetGuideDataname(Type), GuideDirectionEnum.None);
            if (finger != null) 
                finger.SetActive(guideDirection != GuideDirectionEnum.None);
            if (guideDirection != GuideDirectionEnum.None)
            {
                Show();
            }
        }

        protected virtual void OnEnabledChange()
        {
            // A disabled stick is tinted grey but may stay visible. Only the pair enabled &&
            // visible decides whether input is accepted.
            var enabled = Model.Get<bool>(GetEnabledDataname(Type), true);
            if (enabled)
                centerImage.color = Color.white;
            else
                centerImage.color = Color.gray;
            var visible = Model.Get<bool>(GetVisibleDataname(Type), true);
            // A non-static stick's base is shown here only for Grenade and Melee. Other types stay
            // hidden until a press calls Show.
            if (staticStick)
            {
                stickBase.gameObject.SetActive(visible);
            }
            else
            {
                stickBase.gameObject.SetActive(visible && (Type == StickerType.Grenade || Type == StickerType.Melee));
            }

            // Becoming inactive releases the stick, so a held direction is cleared.
            isActive = enabled && visible;
            if (!isActive)
            {
                OnPointerUp(null);
            }
        }

        public bool isActive = true;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (isPressed) return;
            if (!isActive) return;

            // Melee works as a button. A press reports Vector2.up with state true, a release
            // reports zero with false, and the knob never moves.
            if (Type == StickerType.Melee)
            {
                InGameInput.SetStick(StickerType.Melee, Vector2.up, true);
            }
            else
            {
                // Non-static sticks other than Grenade recentre under the touch, so the first
                // offset is zero. Grenade keeps its placed base.
                if (!staticStick && Type != StickerType.Grenade && Type != StickerType.Melee)
                    baseScreenPoint = eventData.position;
                base.OnPointerDown(eventData);
                Show();
                UpdatePosition(eventData.position, true);

                // OnDrag repeats the position update and returns early unless isPressed is true.
                OnDrag(eventData);

                if (finger != null)
                    finger.SetActive(false);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (Type == StickerType.Melee)
            {
                InGameInput.SetStick(StickerType.Melee, Vector2.zero, false);
            }
            else
            {
                // A real release while pressed reports the final finger offset with state false.
                // Otherwise, including the null calls made from code, the offset is measured at
                // the base and comes out zero.
                if (eventData != null && isPressed) UpdatePosition(eventData.position, false);
                else UpdatePosition(baseScreenPoint, false);
                base.OnPointerUp(eventData);

                Hide();

				// Re-reading the guide field after Hide brings back the finger hint and re-shows
				// the stick when a guide is set.
				OnGuideChange ();
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (!isActive) return;
            if (!isPressed) return;
            base.OnDrag(eventData);

            if (Type == StickerType.Melee)
            {
                // Nothing
            }
            else
            {
                UpdatePosition(eventData.position, true);
            }
        }

        void Update()
        {
            if (!isActive) return;
            if (!isPressed && guideDirection != GuideDirectionEnum.None)
            {
                if (Type != StickerType.Grenade || Type != StickerType.Melee)
                {
                    SetDefaultBaseScreenPos();
                    var position = Camera.main.ScreenToWorldPoint(baseScreenPoint);
                    stickBase.position = new Vector3(position.x, position.y, stickBase.parent.transform.position.z);
                }

                // Time.time % 2 runs from 0 to 2, so the clamp ramps 0 to 1 during the first
                // second and holds at 1 for the next. At t = 3.5 the remainder is 1.5, which
                // clamps to 1.
                var time = Mathf.Clamp01(Time.time % 2.0f);
                // The travel is half the base height in screen pixels. With height 300, scale
                // factor 1, ControlScale 0.7 and time 0.5, Forward moves the knob 300·0.5·0.5·0.7
                // = 52.5 px right. ForwardUp uses (1,1), so its diagonal step is √2 times longer.
                // Other guide values leave the point unchanged.
                var stickOffset = stickBase.rect.height * 0.5f * CanvasGetScale.Instance.ScaleFactor;

                switch (guideDirection)
                {
                    case GuideDirectionEnum.Forward:
                        pointerScreenPoint = baseScreenPoint + new Vector2(1, 0) * stickOffset * time*ControlScale;
                        break;

                    case GuideDirectionEnum.ForwardUp:
                        pointerScreenPoint = baseScreenPoint + new Vector2(1, 1) * stickOffset * time*ControlScale;
                        break;

                    case GuideDirectionEnum.Down:
                        pointerScreenPoint = baseScreenPoint + new Vector2(0, -1) * stickOffset * time * ControlScale;
                        break;
                }

                var pointerPosition = Camera.main.ScreenToWorldPoint(pointerScreenPoint);
                stickPointer.position = new Vector3(pointerPosition.x, pointerPosition.y, stickPointer.parent.transform.position.z);
            }
        }

        Vector2 currentDirection = Vector2.zero;

        void UpdatePosition(Vector2 position, bool state)
        {
            // The drag radius comes from the knob's height, not the base's.
            var stickOffset = stickPointer.rect.height * 0.5f * CanvasGetScale.Instance.ScaleFactor;

            // With the base at (285, 237.6), a touch at (385, 237.6) and a radius of 50, the
            // relative offset (100, 0) clamps to (50, 0) and the direction becomes (1, 0).
            var relativePosition = position - baseScreenPoint;
            var offsetClamped = (Vector2)Vector3.ClampMagnitude(relativePosition, stickOffset);

            // During a Forward guide the Grenade stick allows only rightward x. Moving with a Down
            // guide allows only downward y.
            if (Type == StickerType.Grenade && guideDirection == GuideDirectionEnum.Forward)
            {
                offsetClamped.x = Mathf.Clamp(offsetClamped.x, 0, 10000);
                offsetClamped.y = 0;
            }

            if (Type == StickerType.Moving && guideDirection == GuideDirectionEnum.Down)
            {
                offsetClamped.x = 0;
                offsetClamped.y = Mathf.Clamp(offsetClamped.y, -10000, 0);
            }

            // In floating mode the knob stays under the finger and the base is dragged along to
            // sit at most one radius behind it. The reported direction is the same as with a fixed
            // base, but the base itself moves. Grenade is excluded.
            if (!staticStick && floatingStick && Type != StickerType.Grenade)
            {
                pointerScreenPoint = position;
                baseScreenPoint = pointerScreenPoint - offsetClamped;
            }
            else
            {
                pointerScreenPoint = baseScreenPoint + offsetClamped;
            }

            currentDirection = (offsetClamped) / stickOffset;
            InGameInput.SetStick(Type, currentDirection, state);

            // On release the knob snaps back to its local origin instead of following
            // pointerScreenPoint.
            if (state)
            {
                var pointerPosition = Camera.main.ScreenToWorldPoint(pointerScreenPoint);
                stickPointer.position = new Vector3(pointerPosition.x, pointerPosition.y, stickPointer.parent.transform.position.z);
            }
            else
            {
                stickPointer.localPosition = Vector3.zero;
            }

            // The base is repositioned on every call so that floating-mode moves take effect.
            var basePosition = Camera.main.ScreenToWorldPoint(baseScreenPoint);
            stickBase.position = new Vector3(basePosition.x, basePosition.y, stickBase.parent.transform.position.z);
        }

        void Show()
        {
            if (!isActive) return;
            stickPointer.gameObject.SetActive(true);
            stickBase.gameObject.SetActive(true);
        }

        void Hide()
        {
            // Grenade and Melee stay visible after release. A static stick hides only its knob and
            // keeps the base shown.
            if (Type != StickerType.Grenade && Type != StickerType.Melee)
            {
                stickPointer.gameObject.SetActive(false);
                if (!staticStick)
                {
                    stickBase.gameObject.SetActive(false);
                }
            }
        }
    }
}
