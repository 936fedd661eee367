/*
 * Shown when loading finds the client outdated: it makes sure scene 1 is active, raises the
 * wrong-client-version window flag, and opens the store link when the update button is pressed.
 */
namespace DalriVex.FlatArmy
{
    using FSM;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    internal class LoadFailedState : State
    {
        public const string UpdateButton = "update_button";
        public const string WrongClientVersionWindowState = "wrong_client_version_window_state";

        public override string Enter(string prevState, params object[] args)
        {
            Debug.Log("--------- LoadFailedState ---------");
            // Loads scene 1 only when another scene is active, so the window appears without
            // restarting a scene that is already shown.
            if (SceneManager.GetActiveScene().buildIndex != 1)
            {
                SceneManager.LoadScene(1);
            }
            Main.Instance.Data.Set("wrong_client_version_window_state", true);
            return string.Empty;
        }

        public override string Event(string name, params object[] args)
        {
            if (name == "update_button")
            {
                Debug.Log("open link: " + Constants.MarketLink);
                Application.OpenURL(Constants.MarketLink);
            }
            return base.Event(name, args);
        }

        public override string Exit(string nextState, params object[] args)
        {
            return base.Exit(nextState, args);
        }
    }
}
