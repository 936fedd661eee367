using System;
using System.Text;
using DalriVex.Center;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class RegisterWindow : BaseBindableBehaviour
    {
        public Image progressBar;
        public InputFieldControl nickname;
        public ButtonControl registerButton;
        private bool inProgress;

        // Use this for initialization
        private void Start()
        {
            inProgress = false;
            BindEvent(registerButton.dataName, RegisterClick);
            BindChangeField(nickname.dataName, NickChanged);
            Model.Set(ButtonControl.GetEnabledKey(registerButton.dataName), false);
            Model.Set(nickname.DatanameEnabled, true);
            nickname.InputFieldConponent.onValidateInput = NameLetterValidate;
        }

        protected char NameLetterValidate(string text, int pos, char ch)
        {
            // The characters before and after the caret are its neighbours; at the text's start a
            // space and at its end a newline stand in, so that only the apostrophe and space rules
            // apply.
            var prevCh = pos > 0 && text.Length > 0 ? text[Mathf.Clamp(pos - 1, 0, text.Length - 1)] : ' ';
            var nextCh = pos < text.Length ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : '\n';
            if (char.IsLetter(ch) || char.IsDigit(ch))
                return ch;
            // At most one apostrophe is allowed per nickname, never at the start of the text or
            // next to a space or another apostrophe.
            if (ch == '\'' && prevCh != ' ' && prevCh != '\'' && nextCh != '\'' && !text.Contains("'"))
                return ch;
            // A space may not follow or precede another space or an apostrophe, so runs such as
            // two spaces cannot be typed.
            if (ch == ' ' && prevCh != ' ' && prevCh != '\'' && nextCh != ' ' && nextCh != '\'')
                return ch;

            // Returning the null character rejects the typed character.
            return '\0';
        }

        private void NickChanged()
        {
            // The length check uses the trimmed text, so leading and trailing spaces do not count
            // toward the 4 to 16 limit.
            var nick = Model.GetString(nickname.dataName, string.Empty).Trim();
            if (nick.Length < 4 || nick.Length > 16)
            {
                Model.Set(ButtonControl.GetEnabledKey(registerButton.dataName), false);
            }
            else
            {
                Model.Set(ButtonControl.GetEnabledKey(registerButton.dataName), true);
            }
        }

        private void RegisterClick()
        {
            // Guards against a second request while the first is still waiting for its callback.
            if (inProgress) return;
            inProgress = true;
            var nick = Model.GetString(nickname.dataName, string.Empty).Trim();
            // The button is hidden and the field locked until the callback runs, and both are
            // restored on every path except success.
            Model.Set(ButtonControl.GetVisibleKey(registerButton.dataName), false);
            Model.Set(nickname.DatanameEnabled, false);
            progressBar.enabled = true;
            WebClient.Register(nick, (status, data) =>
            {
                inProgress = false;
                if (status == 0)
                {
                    var id = data["id"].InnerText;
                    var pass = data["password"].InnerText;
                    // Credentials are saved before anything else uses them, so the new id and
                    // password persist even if a later step fails.
                    Options.Credentials = new CredentialsInfo(id, pass);
                    Options.Credentials.Save();
                    Debug.LogFormat("Got new credentials for {0}", id);
                    CharacterData.Instance.SetRegistrationsData(nick, id);
                    CharacterData.Manager.UploadCredentials();
                    CharacterData.Manager.NeedSave(true);
                    Main.Send("register_completed", this);
                    return;
                }
                else if (status == 4 ||
                        status == 6 ||
                        status == 2)
                {
                    Main.SendNotifyMessage(L._("nickname_error"));
                }
                else
                {
                    SGAnalytics.LogEvent("Login", "RegisterFail", status.ToString());
                }
                Model.Set(ButtonControl.GetVisibleKey(registerButton.dataName), true);
                progressBar.enabled = false;
                Model.Set(nickname.DatanameEnabled, true);
            });
        }
    }
}
