using System;
using System.Collections.Generic;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Content toggle pair.
    /// </summary>
    [Serializable]
    public class ContentTogglePair
    {
        /// <summary>
        /// if true - paint to standard.
        /// </summary>
        public bool State = false;
        /// <summary>
        /// Item.
        /// </summary>
        public MaskableGraphic Item;
    }

    /// <summary>
    /// Button control.
    /// </summary>
    public class ButtonControl : Selectable, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// The name of the data.
        /// </summary>
        public string dataName = string.Empty;
        /// <summary>
        /// The localization key.
        /// </summary>
        public string localizationKey = string.Empty;
        /// <summary>
        /// The type of the content.
        /// </summary>
        public ContentTypeEnum contentType = ContentTypeEnum.Localized;
        /// <summary>
        /// The capslock.
        /// </summary>
        public bool capslock = true;
        /// <summary>
        /// The click sound.
        /// </summary>
        public string clickSound = "btn.any";

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        protected ZData Model
        {
            get
            {
                return (Main.Instance == null) ? null : Main.Instance.Data;
            }
        }

        /// <summary>
        /// The text content.
        /// </summary>
        public Text TextContent;

        /// <summary>
        /// Apply to all content.
        /// </summary>
        public bool ApplyTransitionsToAllContent = true;
        /// <summary>
        /// The content.
        /// </summary>
        public List<ContentTogglePair> Content = new List<ContentTogglePair>();

        /// <summary>
        /// Show selection image.
        /// </summary>
        public bool ShowSelection = true;
        /// <summary>
        /// Selecteds the image.
        /// </summary>
        protected Image selectedImage;

        /// <summary>
        /// The text key postfix.
        /// Display text data key.
        /// </summary>
        const string textKey = "btn_{0}_text";
        /// <summary>
        /// Gets the text key.
        /// </summary>
        /// <returns>The text key.</returns>
        /// <param name="dataName">Data name.</param>
        public static string GetTextKey(string dataName)
        {
            return string.Format(textKey, dataName);
        }

        /// <summary>
        /// The enabled key.
        /// </summary>
        const string enabledKey = "btn_{0}_enabled";
        /// <summary>
        /// Gets the enabled key.
        /// </summary>
        /// <returns>The enabled key.</returns>
        /// <param name="dataName">Data name.</param>
        public static string GetEnabledKey(string dataName)
        {
            return string.Format(enabledKey, dataName);
        }
        /// <summary>
        /// The visible key.
        /// </summary>
        const string visibleKey = "btn_{0}_visible";
        /// <summary>
        /// Gets the visible key.
        /// </summary>
        /// <returns>The visible key.</returns>
        /// <param name="dataName">Data name.</param>
        public static string GetVisibleKey(string dataName)
        {
            return string.Format(visibleKey, dataName);
        }
        /// <summary>
        /// The glow key.
        /// </summary>
        const string glowKey = "btn_{0}_glow";
        /// <summary>
        /// Gets the glow key.
        /// </summary>
        /// <returns>The glow key.</returns>
        /// <param name="dataName">Data name.</param>
        public static string GetGlowKey(string dataName)
        {
            return string.Format(glowKey, dataName);
        }
        /// <summary>
        /// The blink key.
        /// </summary>
        const string blinkKey = "btn_{0}_blink";
        /// <summary>
        /// Gets the blink key.
        /// </summary>
        /// <returns>The blink key.</returns>
        /// <param name="dataName">Data name.</param>
        public static string GetBlinkKey(string dataName)
        {
            return string.Format(blinkKey, dataName);
        }

        /// <summary>
        /// Raises the enable event.
        /// </summary>
        protected override void OnEnable()
        {
            // Start binds to the model and pushes all current values before the base enable;
            // Bind's bound flag keeps the second call from Unity's own Start from adding handlers
            // twice.
            Start();
            base.OnEnable();

            if (string.IsNullOrEmpty(localizationKey))
                localizationKey = dataName;

            // Content is rebuilt from the child graphics on each enable, keeping the State chosen
            // for any graphic already listed; new graphics default to true, so they take the tint.
            ContentTogglePair[] oldContent = Content.ToArray();
            Content.Clear();
            foreach (var contentItem in GetComponentsInChildren<MaskableGraphic>())
            {
                // The selection image is left out so the color tint never paints it.
                if (contentItem.gameObject.name == "selection") continue;

                ContentTogglePair contentStatePair = new ContentTogglePair();
                contentStatePair.Item = contentItem;
                contentStatePair.State = true;

                // Если фрейз элемента совпадает с ключем пришедшем в Content, устанавливаем его состояние для отображения состояние.
                ContentTogglePair targetPair = oldContent.FirstOrDefault(o=>o.Item==contentItem);
                if(targetPair != null)
                    contentStatePair.State = targetPair.State;

                Content.Add(contentStatePair);

                // The first Text found becomes the label only when none was assigned.
                if (contentItem is Text && TextContent == null)
                    TextContent = contentItem as Text;
            }
            UpdateTransition(interactable);

            if (selectedImage != null && EventSystem.current != null)
            {
                selectedImage.enabled = EventSystem.current.currentSelectedGameObject == this.gameObject;
            }
        }
        /// <summary>
        /// Updates the transition.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        protected virtual void UpdateTransition(bool state)
        {
            if (state)
            {
                DoStateTransition(SelectionState.Normal, true);
            }
            else
            {
                DoStateTransition(SelectionState.Disabled, true);
            }
        }
        /// <summary>
        /// Raises the awake event.
        /// </summary>
        protected override void Awake()
        {
            // Base Awake is not called here; transition is forced to color tint, which
            // DoStateTransition applies to Content rather than a single target graphic.
            transition = Selectable.Transition.ColorTint;
            interactable = true;
        }
        /// <summary>
        /// Adds the selection image.
        /// </summary>
        protected virtual void AddSelectedImage()
        {
            Transform selTransform = transform.FindChild("selection");
            GameObject go = null;
            if (selTransform != null)
            {
                go = selTransform.gameObject;
            }
            else
            {
                go = new GameObject("selection");
                go.transform.SetParent(this.transform);

                LayoutElement le = go.AddComponent<LayoutElement>();
                le.ignoreLayout = true;
            }
            selectedImage = go.GetComponent<Image>();
            if (selectedImage == null)
            {
                selectedImage = go.AddComponent<Image>();
            }
            go.transform.SetAsFirstSibling();
            UpdateSelection();
        }
        /// <summary>
        /// Updates the selection.
        /// </summary>
        protected virtual void UpdateSelection()
        {
            selectedImage.gameObject.transform.localScale = Vector3.one;
            // The selection image is stretched over the button with full anchors and set first
            // among siblings so it draws behind the content.
            selectedImage.gameObject.transform.localPosition = Vector3.one;

            RectTransform buttonRect = this.GetComponent<RectTransform>();
            RectTransform selectionRect = selectedImage.gameObject.GetComponent<RectTransform>();

            selectionRect.anchorMax = Vector2.one;
            selectionRect.anchorMin = Vector2.zero;
            selectionRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonRect.rect.width);
            selectionRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonRect.rect.height);
            selectionRect.anchoredPosition = new Vector2(0, 0);

            if (EventSystem.current != null)
            {
                selectedImage.enabled = EventSystem.current.currentSelectedGameObject == this.gameObject;
            }
        }
        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        protected override void OnDestroy()
        {
            // Without Main there is no model to unbind from, and base OnDestroy is skipped as
            // well.
            if (Main.Instance == null)
                return;

            base.OnDestroy();
            Unbind(Model);
        }
        /// <summary>
        /// Raises the start event.
        /// </summary>
        protected override void Start()
        {
            // Without a model nothing binds, so the button keeps its serialized look and never
            // reacts to data.
            if (Model == null)
                return;

            Bind(Model);
            base.Start();

            // Arguments are null because the handlers read the model directly and ignore them.
            ChangeEnabled(null);
            ChangeVisible(null);
            ChangeText(null);
            ChangeGlow(null);
        }

        /// <summary>
        /// If true - control is bound a model.
        /// </summary>
        protected bool bound;
        /// <summary>
        /// Bind the specified model.
        /// </summary>
        /// <param name="model">Model.</param>
        public virtual void Bind(ZData model)
        {
            // Guards against duplicate handlers when Start runs both from OnEnable and from Unity.
            if (bound)
                return;
            
            model.AddChangeFieldEvent(GetTextKey(dataName), ChangeText);
            model.AddChangeFieldEvent(GetVisibleKey(dataName), ChangeVisible);
            model.AddChangeFieldEvent(GetEnabledKey(dataName), ChangeEnabled);
            model.AddChangeFieldEvent(GetGlowKey(dataName), ChangeGlow);
            model.AddChangeFieldEvent(GetBlinkKey(dataName), ChangeBlink);
            
            bound = true;
        }

        /// <summary>
        /// Unbind the specified model.
        /// </summary>
        /// <param name="model">Model.</param>
        public virtual void Unbind(ZData model)
        {
            // Unbind never clears bound, so a later Bind on the same button adds nothing.
            model.EventManager.RemoveEvent(ChangeEnabled);
            model.EventManager.RemoveEvent(ChangeVisible);
            model.EventManager.RemoveEvent(ChangeText);
            model.EventManager.RemoveEvent(ChangeGlow);
            model.EventManager.RemoveEvent(ChangeBlink);
        }
        /// <summary>
        /// Perform a visual representation of the state of the control.
        /// </summary>
        /// <param name="state">State.</param>
        /// <param name="instant">If set to <c>true</c> instant.</param>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            if (Content == null)
                return;

            foreach (var control in Content)
            {
                // Pairs with State false keep their own color through every transition.
                if (control == null || control.Item == null || !control.State)
                    continue;

                switch (state)
                {
                    case SelectionState.Normal:
                        control.Item.color = colors.normalColor;
                        break;
                    case SelectionState.Highlighted:
                        control.Item.color = colors.highlightedColor;
                        break;
                    case SelectionState.Pressed:
                        control.Item.color = colors.pressedColor;
                        break;
                    case SelectionState.Disabled:
                        control.Item.color = colors.disabledColor;
                        break;
                    default:
                        control.Item.color = colors.normalColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Display the visible state.
        /// </summary>
        /// <param name="_args">Arguments.</param>
        protected void ChangeVisible(ZEventArgs _args)
        {
            // Edit mode leaves the object active so it stays editable.
            if (Application.isEditor && !Application.isPlaying)
            {
                return;
            }

            // A missing visible key counts as visible.
            var state = Model.GetBool(GetVisibleKey(dataName), true);
            gameObject.SetActive(state);
        }

        /// <summary>
        /// If true - has glow.
        /// </summary>
        protected bool isGlow;
        /// <summary>
        /// The material copies made for this button's graphics, reused by glow and blink.
        /// </summary>
        protected List<Material> ownMaterials = new List<Material>();
        /// <summary>
        /// Display the glow.
        /// </summary>
        /// <param name="_args">Arguments.</param>
        public virtual void ChangeGlow(ZEventArgs _args)
        {
            var state = Model.GetBool(GetGlowKey(dataName));
            // Glow is switched off only when it was on before, which leaves a blink set through
            // the same material values alone.
            if (isGlow && !state)
            {
				Content.ForEach(o => o.Item.material.SetFloat("_ModeTwo", 0));
				Content.ForEach(o => o.Item.material.SetFloat("_effect_enabled", 0));
            }
            if (state)
            {
				// Each graphic gets its own material copy, once, before the shader values are set,
				// so other users of the shared material are unaffected.
				Content.ForEach(o => { if (!ownMaterials.Contains(o.Item.material)) ownMaterials.Add(o.Item.material = new Material(o.Item.material)); });
				Content.ForEach(o => o.Item.material.SetFloat("_ModeTwo", 0));
				Content.ForEach(o => o.Item.material.SetFloat("_effect_enabled", 1));
				Content.ForEach(o => o.Item.material.SetFloat("_effect_str", 4));
            }
            isGlow = state;
        }
        /// <summary>
        /// If true - has blink.
        /// </summary>
        protected bool isBlink;
        /// <summary>
        /// Displays the blink.
        /// </summary>
        /// <param name="_args">The arguments.</param>
        public virtual void ChangeBlink(ZEventArgs _args)
        {
            var state = Model.GetBool(GetBlinkKey(dataName));
            // Blink is switched off only when it was on before: a button that never blinked keeps
            // its glow and never writes to the shared material.
            if (isBlink && !state)
            {
                    Content.ForEach(o => o.Item.material.SetFloat("_ModeTwo", 1));
                    Content.ForEach(o => o.Item.material.SetFloat("_effect_enabled", 0));
            }
            if (state)
            {
                    Content.ForEach(o => { if (!ownMaterials.Contains(o.Item.material)) ownMaterials.Add(o.Item.material = new Material(o.Item.material)); });
                    Content.ForEach(o => o.Item.material.SetFloat("_ModeTwo", 1));
                    Content.ForEach(o => o.Item.material.SetFloat("_effect_enabled", 0.65f));
                    Content.ForEach(o => o.Item.material.SetFloat("_effect_str", 1));
            }
            isBlink = state;
        }

        /// <summary>
        /// Raises the pointer down event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            isPressed = true;
        }
        /// <summary>
        /// If true - turn is pressed.
        /// </summary>
        protected bool isPressed;
        /// <summary>
        /// Raises the pointer up event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public override void OnPointerUp(PointerEventData eventData)
        {
            // Only a release that followed a press on this button can click, and only when the
            // release point is still inside its rectangle.
            if (!isPressed)
                return;

            if (eventData != null)
            {
                base.OnPointerUp(eventData);
            }
            isPressed = false;
            // eventData is read here even when null, so callers must pass a real event.
            if (RectTransformUtility.RectangleContainsScreenPoint(this.transform as RectTransform, eventData.position, eventData.enterEventCamera))
            {
                Click();
            }
            else
            {
                Debug.Log("OnPointerUp out of button");
            }
        }

        /// <summary>
        /// Raises the select event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public override void OnSelect(BaseEventData eventData)
        {
            if (eventData != null)
            {
                base.OnSelect(eventData);
            }
            if (selectedImage != null)
            {
                selectedImage.enabled = true;
            }
        }
        /// <summary>
        /// Raises the deselect event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public override void OnDeselect(BaseEventData eventData)
        {
            if (eventData != null)
            {
                base.OnDeselect(eventData);
            }
            if (selectedImage != null)
            {
                selectedImage.enabled = false;
            }
        }

        /// <summary>
        /// Displays the enabled.
        /// </summary>
        /// <param name="_args">Arguments.</param>
        protected virtual void ChangeEnabled(ZEventArgs _args = null)
        {
            if (Main.Instance != null && Main.Instance.Data != null)
            {
                // A missing enabled key keeps the current interactable value.
                interactable = Model.GetBool(GetEnabledKey(dataName), interactable);
            }
            UpdateTransition(interactable);
        }

        /// <summary>
        /// Displays the text.
        /// </summary>
        /// <param name="_args">Arguments.</param>
        protected virtual void ChangeText(ZEventArgs _args)
        {
            if (TextContent == null)
                return;

            // Dynamic text comes from the model, Localized text from the localization key, which
            // falls back to dataName when empty; any other type leaves the text as is.
            if (contentType == ContentTypeEnum.Dynamic)
            {
                TextContent.text = Model.GetString(GetTextKey(dataName), string.Empty);
            }
            else if (contentType == ContentTypeEnum.Localized && L.Localization != null)
            {
                TextContent.text = L._(localizationKey);
            }
            // Upper-casing runs on whatever text is current, even when neither branch set it.
            if (capslock)
            {
                TextContent.text = TextContent.text.ToUpper();
            }
        }

        /// <summary>
        /// Changes the localization key.
        /// </summary>
        /// <param name="key">Key.</param>
        protected virtual void ChangeLocalizationKey(string key)
        {
            localizationKey = key;
            ChangeText(null);
        }
        /// <summary>
        /// Click this instance.
        /// </summary>
        protected virtual void Click()
        {
            // Disabled buttons send nothing, whatever input reached them.
            if (!interactable)
                return;

            // The data name is the message sent, so buttons sharing a name trigger the same
            // handler.
            Main.Send(dataName, this);
        }

        /// <summary>
        /// Raises the pointer click event.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        public void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
