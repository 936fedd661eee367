using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class ServerSelect : MonoBehaviour
    {
        public ServerSelect()
        {
        }

        // Use this for initialization
        private void Start()
        {
            GetComponent<Slider>().onValueChanged.AddListener(OnChange);
        }

        /// <summary>
        /// The slider acts as a switch: only a value above 0.8 flips between the live and test
        /// servers and reloads game data.
        /// </summary>
        public void OnChange(float value)
        {
            if (value > 0.8f)
            {
                // This toggles rather than sets, so each pass above the threshold switches to the
                // other server.
                Options.IsServerTest = !Options.IsServerTest;
                Main.Instance.StateMachine.ChangeState("LoadDataState");
            }
        }
    }
}
