// The hangar scene's squad setup panel (SquadManager with its player lines, invite buttons and friends' rows, and
// SquadInviteManager) and the combat scene's leaderboard (LeaderboardView with its player card), as the engine would load them.
using System;
using System.Linq;
using System.Reflection;
using DalriVex.FlatArmy;
using UnityEngine;
using UnityEngine.UI;

namespace FlatArmy.Host
{
    public static class SquadScene
    {
        // The objects of the scene just loaded: 2 the hangar, 3 the combat.
        public static void Create(int scene)
        {
            if (scene == 2)
                Squad();
            if (scene == 3)
                Leaderboard();
        }

        // SquadManager stays on in the whole hangar (it takes a friend's invite and shows its question box); what it shows is
        // on the squad setup panel: the game and map, the teams, the player lines with the invite buttons ("add_player"), and
        // the friends window (while squad_setup_friends is on) whose online friends' rows have an "invite" button.
        public static SquadManager Squad()
        {
            var root = new GameObject("squad_manager");
            root.SetActive(false); // Awake runs once the fields are set, as when the scene loads
            var panel = Program.Child(new GameObject("squad_setup"), root.transform);
            var players = Program.Child(new GameObject("players"), panel.transform);
            var statuses = Enum.GetValues(typeof(SquadPlayerStatusEnum)).Cast<object>().Select(s => Program.Blank()).ToArray();
            var line = Program.Fill(Program.Child(new GameObject("player_line"), players.transform).AddComponent<SquadPlayerLine>(), "statuses", statuses);
            var empty = Program.Fill(Program.Child(new GameObject("add_player_line"), players.transform).AddComponent<SquadEmptyLine>());
            Field(empty, "btn").name = "add_player";
            Program.Buttons(panel, "squad_setup_play_button");
            var friends = Program.Child(new GameObject("friends_window"), panel.transform);
            friends.AddComponent<UIControl>().dataName = "squad_setup_friends";
            Program.Child(new GameObject("close"), friends.transform).AddComponent<ButtonControl>().dataName = "squad_setup_friends_close_btn";
            var row = Program.Fill(Program.Child(new GameObject("friend_row"), friends.transform).AddComponent<FriendInfo>());
            Field(row, "Btn").name = "invite";
            // The templates the panel copies are hidden.
            foreach (var template in new Component[] { line, empty, row })
                template.gameObject.SetActive(false);

            var squad = root.AddComponent<SquadManager>();
            foreach (var part in new[] { "teamOne", "teamTwo" })
            {
                var team = Set(squad, part, Program.Child(new GameObject(part), panel.transform).transform);
                Program.Child(new GameObject("label"), team).AddComponent<Text>();
            }
            Set(squad, "linePrefab", line);
            Set(squad, "lineEmptyPrefab", empty);
            Set(squad, "friendPrefab", row);
            Set(squad, "loading", Program.Child(new GameObject("loading"), friends.transform));
            Set(squad, "message", Program.Child(new GameObject("message"), friends.transform).AddComponent<Text>());
            foreach (var part in new[] { "gameTypeText", "mapText" })
                Set(squad, part, Program.Child(new GameObject(part), panel.transform).AddComponent<Text>());
            Program.Fill(root.AddComponent<SquadInviteManager>(), "prefabLine", row);
            panel.transform.SetParent(Program.Part(root.transform, PanelEnum.TeamSetupCombat).transform, false);
            root.SetActive(true);
            return squad;
        }

        // The leaderboard: a card per player of the room (its icon, name and score), full width or collapsed.
        public static LeaderboardView Leaderboard()
        {
            var root = new GameObject("leaderboard");
            root.SetActive(false);
            root.AddComponent<RectTransform>();
            var card = Program.Child(new GameObject("leaderboard_card"), root.transform);
            card.AddComponent<RectTransform>();
            card.AddComponent<CanvasGroup>();
            var row = Program.Fill(card.AddComponent<LeaderboardCard>());
            row.DeadIcon = Program.Blank();
            var board = root.AddComponent<LeaderboardView>();
            board.playerCardPrefab = row;
            root.AddComponent<LeaderboardRows>();
            root.SetActive(true);
            return board;
        }

        // A private serialized field of a scene component, read or set as the scene's saved values would.
        static Component Field(object owner, string name)
        {
            return (Component)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        static T Set<T>(object owner, string name, T value)
        {
            owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(owner, value);
            return value;
        }
    }

    // What the leaderboard's cards show, logged when it changes: full or partial (collapsed), then each shown card's name and score
    // from the top.
    public class LeaderboardRows : MonoBehaviour
    {
        private string shown;

        private void Update()
        {
            var view = GetComponent<LeaderboardView>();
            var cards = GetComponentsInChildren<LeaderboardCard>().OrderBy(c => c.NewIndex).ToList();
            if (cards.Count == 0 || cards.Any(c => c.elem.preferredWidth != 0 && c.elem.preferredWidth != view.preferredWidth))
                return; // none yet, or still opening or closing
            var text = (cards[0].elem.preferredWidth == 0 ? "partial: " : "full: ") + string.Join(", ", cards.Select(c => c.PlayerName.text + " " + c.PlayerKda.text));
            if (text != shown)
                Debug.Log("[leaderboard] " + (shown = text));
        }
    }
}
