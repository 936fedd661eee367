/*
 * Shows the registration window in scene 1 on entry and, when register_completed comes in, logs
 * the success, hides the window and moves to HangarState.
 */
namespace DalriVex.FlatArmy
{
    using FSM;
    using DalriVex.Center;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    internal class RegistrationState : State
    {
        public static string KeyPart = "PLACEHOLDER_KEY_PART";

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- RegistrationState ---------");            
            base.Data = Main.Instance.Data;
            SceneManager.LoadScene(1);
            base.Data.Set("show_register_window", true);
            return base.Enter(prevState, args);
        }

        public override string Event(string name, params object[] args)
        {
            // Returning a state name from Event leads to that state, as RewardState does with
            // HangarState; every other event falls through to the base handler.
            if (name == "register_completed")
            {
                SGAnalytics.LogEvent("Login", "RegisterSuccess");
                base.Data.Set("show_register_window", false);
                return "HangarState";
            }
            return base.Event(name, args);
        }

        /// <summary>
        /// Key names shared with the registration UI; ShowWindow and Completed match the literals
        /// used in this class.
        /// </summary>
        public static class Register
        {
            public const string Completed = "register_completed";
            public const string EnableWindow = "enable_register_window";
            public const string NickName = "nick_name_to_register";
            public const string ProgressBarShow = "registration_progressbar";
            public const string ShowWindow = "show_register_window";
        }
    }
}
