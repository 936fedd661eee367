/*
 * Slides and fades a UI panel in and out whenever a bound data field changes. Awake makes sure a
 * CanvasGroup exists and caches the RectTransform. Start binds the DataName field to OnChange,
 * records the shown and hidden positions and snaps to the current State. OnChange builds a
 * two-step ContinuesPath that Update advances each frame; subclasses supply DataName and State and
 * may hook OnStartOpen and OnEndClose.
 */
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.UI;
namespace DalriVex.FlatArmy
{
    public abstract class BaseSliding : BaseBindableBehaviour
    {
        public enum SlidingType {None, Top, Right, Bottom, Left, WOAlpha}
        public SlidingType Slide;

        /// <summary>
        /// Each OnChange replaces this with a new path, so an unfinished animation is dropped and
        /// Update advances only the newest one.
        /// </summary>
        private ContinuesPath path;

        private RectTransform tr;
        /// <summary>
        /// Anchored position while shown. positionOff is where the panel rests while hidden, and
        /// both are taken in Start from the position set in the layout.
        /// </summary>
        private Vector2 positionOn;
        private Vector2 positionOff;
        protected CanvasGroup group;

        /// <summary>
        /// The state last switched to. OnChange compares it with State, so a notification with an
        /// unchanged value does nothing.
        /// </summary>
        protected bool currentState;

        /// <summary>
        /// Gets the name of the data.
        /// </summary>
        /// <value>The name of the data.</value>
        protected abstract string DataName { get; }
        /// <summary>
        /// Gets a value indicating whether this <see cref="DalriVex.FlatArmy.BaseSliding"/> is state.
        /// </summary>
        /// <value><c>true</c> if state; otherwise, <c>false</c>.</value>
        protected abstract bool State { get; }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected virtual void Awake()
        {
            group = GetComponent<CanvasGroup>();

            if (group == null)
            {
                group = gameObject.AddComponent<CanvasGroup>();
            }

            tr = transform as RectTransform;
        }
        /// <summary>
        /// Start this instance.
        /// </summary>
        protected virtual void Start()
        {
            BindChangeField(DataName, new ActionEvent(OnChange));

            positionOn = tr.anchoredPosition;
            positionOff = tr.anchoredPosition;
            // Each offset is one full rect height or width, so a 200-high panel with Top rests 200
            // units higher when hidden. None and WOAlpha leave both positions equal.
            switch (Slide)
            {
                case SlidingType.None:
                    break;
                case SlidingType.Top:
                    positionOff += Vector2.up * tr.rect.height;
                    break;
                case SlidingType.Right:
                    positionOff += Vector2.right * tr.rect.width;
                    break;
                case SlidingType.Bottom:
                    positionOff -= Vector2.up * tr.rect.height;
                    break;
                case SlidingType.Left:
                    positionOff -= Vector2.right * tr.rect.width;
                    break;
            }

            currentState = State;
            EnableSwitch(currentState);

            tr.anchoredPosition = !currentState ? positionOff : positionOn;
        }
        /// <summary>
        /// Update this instance.
        /// </summary>
        protected virtual void Update()
        {
            if (path != null)
                path.Update();
        }
        /// <summary>
        /// Raises the start open event.
        /// </summary>
        protected virtual void OnStartOpen()
        {
        }
        /// <summary>
        /// Raises the end close event.
        /// </summary>
        protected virtual void OnEndClose()
        {
        }
        /// <summary>
        /// Enables the switch.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        protected virtual void EnableSwitch(bool state)
        {
            // WOAlpha leaves alpha untouched. For every type, a hidden panel stops taking clicks
            // and raycasts.
            if (Slide != SlidingType.WOAlpha)
                group.alpha = !state ? 0 : 1;
            group.interactable = state;
            group.blocksRaycasts = state;
        }
        /// <summary>
        /// Raises the change event.
        /// </summary>
        protected virtual void OnChange()
        {
            float duration = 0.1f;
            if (State != currentState)
            {
                EnableSwitch(currentState);
                currentState = State;

                if (currentState)
                {
                    OnStartOpen();
                }
                path = new ContinuesPath();
                // This first step snaps the panel to the animation's start: the hidden position
                // when opening, the shown position when closing.
                path.Add(new DContinueAction(() =>
                    {
                        tr.anchoredPosition = !currentState ? positionOn : positionOff;
                        return Statuses.Next;
                    }));
                path.Add(new DContinueActionWithPath((ContinuesPath p) =>
                    {
                        float p2 = 0f;
                        if (currentState)
                        {
                            // Opening holds at 0 for one duration and then ramps over the next. A
                            // DeltaF of 0.15 gives (0.15 - 0.1) / 0.1 = 0.5, so the panel is
                            // halfway in and half opaque.
                            p2 = Mathf.Clamp01((p.DeltaF - duration) / duration);
                            tr.anchoredPosition = Vector2.Lerp(positionOff, positionOn, p2);
                            if (Slide != SlidingType.WOAlpha)
                                group.alpha = p2;
                            if (p2 < 1f)
                                return Statuses.Wait;
                        }
                        else
                        {
                            // Closing starts at once. A DeltaF of 0.05 gives 1 - 0.5 = 0.5, and
                            // the step returns Wait until p2 reaches 0.
                            p2 = 1f - Mathf.Clamp01(p.DeltaF / duration);
                            tr.anchoredPosition = Vector2.Lerp(positionOff, positionOn, p2);
                            if (Slide != SlidingType.WOAlpha)
                                group.alpha = p2;
                            if (p2 > 0f)
                                return Statuses.Wait;
                        }

                        // Runs only after the ramp ends. It applies the new interaction flags,
                        // then snaps the panel exactly to its end point.
                        EnableSwitch(currentState);
                        if (!currentState)
                        {
                            OnEndClose();
                        }
                        tr.anchoredPosition = !currentState ? positionOff : positionOn;
                        return Statuses.Next;
                    }));
            }
        }
    }
}
