/*
 * Drives the squad setup panel. A timer-driven Service reads the shared squad game info from the
 * Model, keeps one player row per nickname under the right team container, and shows invite
 * buttons only to the master. An invite button opens a friends list by setting a Model flag, and
 * picking an online friend sends an invite carrying the team chosen earlier. Incoming squad-invite
 * private messages become a yes/no message box, and switching panels tears down the player rows so
 * that they are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{

    public class SquadManager : BaseBindableBehaviour
    {
        [SerializeField] private Text gameTypeText;
        [SerializeField] private Text mapText;
        [SerializeField] private Transform teamOne;
        [SerializeField] private Transform teamTwo;
        [SerializeField] private SquadPlayerLine linePrefab;
        [SerializeField] private SquadEmptyLine lineEmptyPrefab;
        [SerializeField] private GameObject loading;
        [SerializeField] private FriendInfo friendPrefab;
        [SerializeField] private Text message;
        private TimersManager timer;

        private Dictionary<string, SquadPlayerLine> playerLines = new Dictionary<string, SquadPlayerLine>();
        private Dictionary<PhotonAccountInfo, FriendInfo> currentRows = new Dictionary<PhotonAccountInfo, FriendInfo>();
        /// <summary>
        /// Indexed by SquadPlayerInfo.Team: 0 is the prefab's own container for games without
        /// teams, while 1 and 2 are the team containers.
        /// </summary>
        private Transform[] parents;
        /// <summary>
        /// Uses the same indexing as parents; entries 1 and 2 are moved into the team containers,
        /// so they hide along with them.
        /// </summary>
        private List<SquadEmptyLine> addPlayerButtons;
        private int currentInviteTeam;

        void Awake()
        {
            loading.gameObject.SetActive(true);
            Model.Set("squad_setup_friends",  false);
            message.text = L._("loading");
            timer = new TimersManager(this);

            teamOne.GetComponentInChildren<Text>().text = L._("team").ToUpper() + " 1";
            teamTwo.GetComponentInChildren<Text>().text = L._("team").ToUpper() + " 2";

            parents = new []{linePrefab.transform.parent, teamOne, teamTwo};
            // Each button captures its team index; pressing it stores that index and shows the
            // friends list.
            addPlayerButtons = new List<SquadEmptyLine>() { AddInviteButton(0), AddInviteButton(1), AddInviteButton(2) };
            addPlayerButtons[1].transform.SetParent(teamOne);
            addPlayerButtons[2].transform.SetParent(teamTwo);

            BindChangeField("panel", OnPanelChanged);
        }

        protected void OnEnable()
        {
            // Bound in OnEnable and unbound in OnDisable, so the handler runs only while this
            // component is enabled.
            Main.Instance.Chat.BindChannelAction("private", OnPMRecived);
        }

        protected void OnDisable()
        {
            Main.Instance.Chat.UnbindChannelAction(OnPMRecived);
        }

        private void OnPMRecived(ZEventArgs eventInfo)
        {
            UnityEngine.Debug.LogWarning("OnPMRecived");

            try {
                // The invite payload is expected at Args[1]; a wrong type or a missing entry ends
                // in an exception that is logged rather than rethrown.
                PrivateMessage privateMessage = eventInfo.Args[1] as PrivateMessage;
                if(privateMessage.Type == PrivateMessage.TypeEnum.InviteToSquad){
                    SquadGameInfo info = privateMessage.Message as SquadGameInfo;
                    MessageContent content = MessageContent.GetWindowYesNo("invite_question", L._("invite_question", info.Master), info);
                    Main.Send("messagebox_show", this, content);
                }
            } catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Clearing the rows forces Service to create fresh lines the next time the setup panel is
        /// shown.
        /// </summary>
        private void OnPanelChanged()
        {
            teamOne.gameObject.SetActive(false);
            teamTwo.gameObject.SetActive(false);
            addPlayerButtons[0].gameObject.SetActive(false);

            foreach(var p in playerLines) {
                Destroy(p.Value.gameObject);
            }
            playerLines.Clear();
        }

        private SquadEmptyLine AddInviteButton(int team) {
            SquadEmptyLine btn = lineEmptyPrefab.Clone();
            btn.AddAction(() => {
                currentInviteTeam = team;
                Model.Set("squad_setup_friends", true);
            });
            return btn;
        }

        void Update()
        {
            if (timer != null)
            {
                timer.Service();
            }
        }

        /// <summary>
        /// This attribute registers the method with TimersManager, and Update ticks that timer.
        /// </summary>
        [TimersManager.Timer(1f)]
        private void Service()
        {
            if(Model.Get<PanelEnum>("panel") != PanelEnum.TeamSetupCombat) return;

            var data = Model.Get("squad_setup_game_info", (SquadGameInfo)null);

            if(data != null) {
                var gameType = data.GetGameType();
                var map      = data.GetMap();

                if (gameType != null)
                {
                    gameTypeText.text = gameType.DisplayText;
                } else {
                   Debug.LogError("[SquadManager] Service() room gametype not found");
                   gameTypeText.text = string.Empty;
                }

                if (map != null)
                {
                    mapText.text = map.DisplayText;
                } else {
                   Debug.LogError("[SquadManager] Service() room map not found");
                   mapText.text = string.Empty;
                }


                bool isTeam = data.GameType.IsTeamGametype();
                // Four players counts as full for every game type, and no invite button is shown
                // then.
                bool isFull = data.Players.Count == 4;

                teamOne.gameObject.SetActive(isTeam);
                teamTwo.gameObject.SetActive(isTeam);

                if(isTeam) {
                    int oneCount = data.Players.Count(o => o.Team == 1);
                    int twoCount = data.Players.Count(o => o.Team == 2);
                    int max = 2;
                    // Example: team one with 2 players hides its button, while team two with 1
                    // player out of 3 in total keeps its button for the master.
                    addPlayerButtons[1].gameObject.SetActive(!isFull && data.IsMaster && oneCount < max);
                    addPlayerButtons[2].gameObject.SetActive(!isFull && data.IsMaster && twoCount < max);
                }
                // In team games, buttons 1 and 2 are used instead; in other games, those two sit
                // inside hidden containers.
                addPlayerButtons[0].gameObject.SetActive(!isFull && data.IsMaster && !isTeam);

                foreach(var sp in data.Players) {
                    if(!playerLines.ContainsKey(sp.Nickname))
                    {
                        // The remove button is decided only when a line is created; UpdatePlayer
                        // later refreshes the text and status but not this choice.
                        bool isActiveButton = sp.Nickname != CharacterData.Instance.Nickname && data.IsMaster;
                        SquadPlayerLine line = linePrefab.Clone();
                        line.SetupPlayer(sp, isActiveButton);
                        playerLines[sp.Nickname] = line;
                    } else {
                       playerLines[sp.Nickname].UpdatePlayer(sp);
                    }

                    // Team must be 0, 1 or 2 to index parents; a change of team moves the existing
                    // line to the new container.
                    if(playerLines[sp.Nickname].transform.parent != parents[sp.Team]) {
                        playerLines[sp.Nickname].transform.parent = parents[sp.Team];
                    }
                }

                // Iterates over a copy so that entries can be removed; each remaining line is
                // moved to the top in dictionary order.
                foreach(var playerInfo in playerLines.ToArray() ) {
                    if(data.Players.Count(o => o.Nickname == playerInfo.Key) == 0) {
                        Destroy(playerLines[playerInfo.Key].gameObject);
                        playerLines.Remove(playerInfo.Key);
                    } else {
                        playerInfo.Value.transform.SetAsFirstSibling();
                    }
                }
            }

            UpdateFriends();

            loading.gameObject.SetActive(!Main.Instance.Chat.IsConnected);
        }


        private void UpdateFriends(){
            // With no friends, every row is destroyed and the message replaces the list.
            if(!Main.Instance.Chat.IsHaveFriends) {
                currentRows.ToList().ForEach(o => {
                    Destroy(o.Value.gameObject);
                });
                currentRows.Clear();

                message.gameObject.SetActive(true);
                message.text = L._("friends_not_found");

                return;
            }

            message.gameObject.SetActive(false);
            // Rows are matched by using the friend object as the dictionary key; matching rows are
            // reused and updated, and the others are cloned.
            Dictionary<PhotonAccountInfo, FriendInfo> newRows = new Dictionary<PhotonAccountInfo, FriendInfo>();


            foreach (var p in Main.Instance.Chat.Friends)
            {
                FriendInfo row;
                if (currentRows.ContainsKey(p))
                {
                    row = currentRows[p];
                }
                else
                {
                    row = friendPrefab.Clone();
                }

                row.Setup(p);

                // Only online friends get an invite button. The invite uses the team stored when
                // the invite button was pressed, and it closes the friends list afterwards.
                if(p.Status == ChatUserStatusEnum.Online) {
                    row.SetupButton(L._("invite"), () => {
                        SquadPlayerInfo inv = new SquadPlayerInfo();
                        inv.Nickname = p.Nickname;
                        inv.Level = p.Level;
                        inv.Status = SquadPlayerStatusEnum.Offline;
                        inv.Team = currentInviteTeam;
                        UnityEngine.Debug.LogWarning("invite " + p.Nickname);
                        InviteToSquad(inv);
                        Model.Set("squad_setup_friends", false);
                    });
                }

                newRows[p] = row;
            }

            // Clean old buttons
            var oldRows = currentRows.Where(o => !newRows.ContainsKey(o.Key)).ToList();
            oldRows.ForEach(o => {
                Destroy(o.Value.gameObject);
            });

            currentRows = newRows;

            OrderPlayers();
        }

        private void InviteToSquad(SquadPlayerInfo inv) {
            Main.Send("squad_setup_invite_player", null, inv);
        }

        private void OrderPlayers() {
            int i = 0;

            // Rows are sorted by status value descending, then by level distance to the local
            // player. Because each row is moved to first sibling in turn, the last one sorted ends
            // up on top. Example with local level 10: friends at levels 12 and 7 sort as 12 then
            // 7, so 7 is shown above 12.
            foreach(var item in currentRows
                .OrderByDescending(o => (int)o.Key.Status)
                .ThenBy(o => Mathf.Abs(o.Key.Level - CharacterData.Instance.Level))) {

                    // The counter is raised before the test, so the first row gets the lighter
                    // grey and the rows alternate after it.
                    if(++i % 2 == 0) {
                        item.Value.BgImage.color = new Color(0.1f, 0.1f, 0.1f, 0.6f);
                     }else {
                         item.Value.BgImage.color = new Color(0.2f, 0.2f, 0.2f, 0.6f);
                    }

                    item.Value.transform.SetAsFirstSibling();
            }
        }
    }
}
