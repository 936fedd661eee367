using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class MessageContent
    {
        public MessageContent()
        {
            Buttons = new List<string>();
            // A default id comes from the hash code, so messages created without an id are
            // unlikely to collide in the duplicate check.
            Id = GetHashCode().ToString();
        }

        public string Id { get; set; }
        public string Text { get; set; }
        public List<string> Buttons { get; set; }
        public object Content { get; set; }

        public static MessageContent GetWindowYesNo(string id, string text, object content = null)
        {
            return GetWindow(id, text, new[] {"yes", "no"}, content);
        }

        public static MessageContent GetWindow(string id, string text, 
            IEnumerable<string> buttonsText, object content = null)
        {
            var messageContent = new MessageContent();
            messageContent.Text = text;
            // A null or empty id keeps the hash-based default.
            if (!string.IsNullOrEmpty(id))
            {
                messageContent.Id = id;
            }
            foreach (var str in buttonsText)
            {
                messageContent.Buttons.Add(str);
            }
            messageContent.Content = content;
            return messageContent;
        }

        public static MessageContent GetWindow(string text, IEnumerable<string> buttonsText)
        {
            return GetWindow(null, text, buttonsText);
        }

        public static MessageContent GetWindow(string id, string text, string button)
        {
            return GetWindow(id, text, new[] {button});
        }

        public static MessageContent GetNotificationWindow(string text)
        {
            // A notification has no fixed id and a single "ok" button.
            return GetWindow(null, text, "ok");
        }
    }
}
