/*
 * Displays one squad member row and wires its remove button to send a removal request by nickname.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class SquadPlayerLine : MonoBehaviour
    {
        [SerializeField] private Image status;
        [SerializeField] private Text nickname;
        [SerializeField] private Button btnRemove;
        [SerializeField] private Sprite[] statuses;

        public void SetupPlayer(SquadPlayerInfo info, bool showButton)
        {
            UpdatePlayer(info);
            btnRemove.gameObject.SetActive(showButton);

            // Old listeners are cleared, so a reused line sends only the nickname passed in this
            // call.
            btnRemove.onClick.RemoveAllListeners();
            btnRemove.onClick.AddListener(() => {
                Main.Send("squad_setup_remove_player", null, info.Nickname);
            });
        }

        public void UpdatePlayer(SquadPlayerInfo info){
            nickname.text = string.Format("[{0}] {1}", info.Level, info.Nickname);
            // A status with no matching sprite falls back to the first sprite; an empty sprite
            // array would throw.
            status.sprite = statuses.ElementAtOrDefault((int)info.Status) ?? statuses.First();
            nickname.color = info.Nickname == CharacterData.Instance.Nickname ? Color.yellow : Color.white;
        }

    }
}
