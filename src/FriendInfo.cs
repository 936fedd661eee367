/*
 * Fills one friend row from a PhotonAccountInfo with the rating icon, the Elo text, a
 * level-and-nickname line, the Facebook name and a colored, localized status. The action button
 * stays hidden until SetupButton shows it with a label and a single click handler. Setup hides the
 * button again, so a reused row must call SetupButton after Setup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class FriendInfo : MonoBehaviour 
    {
        public Text  EloText, NicknameText, FbNameText, StatusText;
        public Image BgImage;
        public Image IconImage;
        [SerializeField]
        Text BtnText;
        [SerializeField]
        Button       Btn;

        void Awake()
        {
            Btn.gameObject.SetActive(false);
        }


        public void Setup(PhotonAccountInfo item)
        {
            Btn.gameObject.SetActive(false);
            IconImage.sprite  = item.Rating.Icon;
            EloText.text      = item.Rating.EloFormated;
            // For example, level 12 and nickname Ace give "[12] Ace".
            NicknameText.text = string.Format("[{0}] {1}",item.Level, item.Nickname);
            FbNameText.text   = item.FacebookName;
            switch (item.Status)
            {
                case ChatUserStatusEnum.Online:
                    StatusText.color = Color.white;
                    StatusText.text  = L._("player_inlobby");
                    break;
                case ChatUserStatusEnum.InSquad:
                    StatusText.color = Color.yellow;
                    StatusText.text  = L._("player_insquad");
                    break;
                case ChatUserStatusEnum.InGame:
                    StatusText.color = Color.red;
                    StatusText.text  = L._("player_ingame");
                    break;
                // Offline and any status not listed share the gray offline label.
                case ChatUserStatusEnum.Offline:
                default:
                    StatusText.color = Color.gray;
                    StatusText.text  = L._("player_offline");
                    break;
            }
        }

        public void SetupButton(string text, UnityEngine.Events.UnityAction action)
        {
            Btn.gameObject.SetActive(true);
            BtnText.text = text;
            // Removing the old listeners first keeps a single handler when the row is set up
            // again.
            Btn.onClick.RemoveAllListeners();
            Btn.onClick.AddListener(action);
        }
    }
}
