using System.Collections.Generic;
using System.Linq;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Shows queued message dialogs one at a time, fading and scaling them open and closed over a
    /// step path.
    /// </summary>
    public class MessageBox : BaseBindableBehaviour
    {
        private MessageInfo info;

        private MessageContent currentContent;
        private ContinuesPath path = new ContinuesPath();
        private List<GameObject> currentButtons = new List<GameObject>();
        private Queue<MessageContent> queue;

        // Use this for initialization
        private void Start()
        {
            queue = new Queue<MessageContent>();
            GameObject window = Instantiate(ResourceHolder.Instance.MessageBoxPrefab);
            window.name = "message_box";
            window.transform.SetParentClear(transform);
            info = window.GetComponentInChildren<MessageInfo>();
            // The window starts hidden and non-interactive until the first message is taken from
            // the queue.
            info.canvas.enabled = false;
            info.group.interactable = false;
            BindEvent(Events.MessageBoxShow, Show);
            BindEvent("messagebox_button_press", ButtonPressed);
            BindEvent(Events.MessageBoxButtonNoClosed, CloseMessageBoxButtonNo);
        }

        // Update is called once per frame
        private void Update()
        {
            path.Update();
            // A new message is dequeued only when none is current, so dialogs never overlap.
            if (queue.Count > 0 && currentContent == null)
            {
                var content = queue.Dequeue();
                path.Add(delegate
                    {
                        info.canvas.enabled = true;
                        info.group.interactable = true;
                        // Alpha and scale start at zero so the open animation grows from nothing.
                        info.group.alpha = 0;
                        info.Recttransform.localScale = Vector3.zero;
                        // currentContent is set inside the path step rather than on dequeue, so it
                        // stays null until any queued close step ahead of it has finished.
                        currentContent = content;
                        Main.Instance.Data.Set(Fields.CurrentId, currentContent.Id);
                        SetupWindow();
                    });
                path.Add(OpenDelegate);
            }
        }

        private void Show(ZEventArgs args)
        {
            var content = args.Args[0] as MessageContent;
            // A message whose id is already queued or on screen is dropped with a warning instead
            // of being shown twice.
            if (queue.Any(w => w.Id == content.Id)
                || currentContent != null && currentContent.Id == content.Id)
            {
                Debug.LogWarning("Duplicate on show messageBox with same id: " + content.Id);
                return;
            }
            queue.Enqueue(content);
        }

        private string GetCurrentMessageBoxId()
        {
            return currentContent != null ? currentContent.Id : null;
        }

        private void ButtonPressed(ZEventArgs args)
        {
            var button = args.Sender as ButtonControl;
            // The result stays -1 when the sender matches none of the current buttons.
            var result = -1;
            for (var i = 0; i < currentButtons.Count; i++)
            {
                if (currentButtons[i].GetComponent<ButtonControl>() == button)
                    result = i;
            }
            path.Add(CloseDelegate);
            path.Add(delegate
            {
                // A second close queued for the same dialog finds currentContent cleared and does
                // nothing.
                if (currentContent == null) return;
                var id = currentContent.Id;
                info.canvas.enabled = false;
                info.group.interactable = false;
                Main.Send(Events.MessageBoxClosed, this, id, result, currentContent.Content);
                // The current id is cleared before currentContent, after the closed event has been
                // sent with the old id.
                Main.Instance.Data.Set(Fields.CurrentId, null);
                currentContent = null;
            });
        }

        private void CloseMessageBoxButtonNo()
        {
            path.Add(CloseDelegate);
            path.Add(delegate
            {
                if (currentContent == null) return;
                var id = currentContent.Id;
                info.canvas.enabled = false;
                info.group.interactable = false;
                // Closing this way always reports button index 1, the second button, "no" in a
                // yes/no window.
                Main.Send(Events.MessageBoxClosed, this, id, (int)MessageBoxResult.NO, currentContent.Content);
                Main.Instance.Data.Set(Fields.CurrentId, null);
                currentContent = null;
            });
        }

        private void SetupWindow()
        {
            info.Text.text = currentContent.Text;
            // Buttons from the previous message are destroyed before new ones are created from the
            // prefab.
            currentButtons.ForEach(o => Destroy(o));
            currentButtons.Clear();
            if (currentContent.Buttons.Count == 0)
            {
                // With no buttons the whole button row, the prefab's parent, is hidden.
                info.ButtonPrefab.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                info.ButtonPrefab.transform.parent.gameObject.SetActive(true);
                for (var i = 0; i < currentContent.Buttons.Count; i++)
                {
                    var button = currentContent.Buttons[i];
                    var control = Instantiate(info.ButtonPrefab);
                    // Every button sends the same event, and ButtonPressed finds which one was
                    // pressed by its position in currentButtons.
                    control.dataName = "messagebox_button_press";
                    control.localizationKey = button;
                    control.transform.SetParentClear(info.ButtonPrefab.transform.parent);
                    control.gameObject.SetActive(true);
                    currentButtons.Add(control.gameObject);
                }
            }
        }

        private Statuses OpenDelegate(ContinuesPath p)
        {
            return ChangeState(p, true);
        }

        private Statuses CloseDelegate(ContinuesPath p)
        {
            return ChangeState(p, false);
        }

        private Statuses ChangeState(ContinuesPath p, bool state)
        {
            var changeTime = 0.2f;
            // Progress runs from 0 to 1 over 0.2 seconds; for example, 0.1 s in gives 0.5, and
            // closing turns that into 0.5 counting down.
            var value = Mathf.Clamp01(p.DeltaF/(changeTime));
            if (!state)
            {
                value = Mathf.Clamp01(1 - value);
            }
            info.group.alpha = value;
            var scale = info.Animation.Evaluate(value);
            info.Recttransform.localScale = Vector3.one*scale;
            // The step keeps waiting until the 0.2 seconds have passed, then lets the path move
            // on.
            return p.DeltaF < changeTime
                ? Statuses.Wait
                : Statuses.Next;
        }

        public class Ids
        {
            public const string FatalMsgBox = "fatal";
            public const string NotifyMsgBox = "notify";
            public const string IsNotEnoughGold = "isnt_enough_gold";
            public const string IsNotEnoughTags = "isnt_enough_tags";
            public const string SalvageItem = "salvage_item";
            public const string ChangeLanguage = "change_language";
            public const string BloodWarning = "blood_warning";
            public const string CreateOrRestoreAccount = "create_or_restore_account";
            public const string LeaveSquad = "leave_squad_window";
            public const string InviteQuestion = "invite_question";
        }

        public class Events
        {
            public const string MessageBoxClosed = "messagebox_closed";
            public const string MessageBoxShow = "messagebox_show";
            public const string MessageBoxButtonNoClosed = "messagebox_button_NO_closed";
        }

        public static class Fields
        {
            public const string CurrentId = "current_messagebox_id";
        }
    }
}
