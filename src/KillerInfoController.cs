/*
 * Shows a death banner with the killer's weapon icon, a headshot marker and a caption whenever the
 * "show_killer_banner_info" event arrives. The handler builds a three-step ContinuesPath that
 * Update advances each frame: fade in while DeltaF runs to 0.5, hold until DeltaF reaches 3, then
 * fade out or hide. The shared data flag "killer_info_showing_state" is true while the banner
 * runs. It turns false when the banner ends or is suppressed because the end-game counter is
 * showing.
 */
using DalriVex.FSM;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class KillerInfoController :BaseBindableBehaviour
    {
        /// <summary>
        /// Exposes the data key this controller writes; the handler below spells the same key out
        /// as a literal.
        /// </summary>
        public static class Fields
        {
            public const string KillerInfoState = "killer_info_showing_state";
        }

        public Image icon;
        public Text killedBy;
        public Text killerName;
        public GameObject headshot;
        public Sprite noWeaponIcon;

        /// <summary>
        /// The current banner animation, or null when none runs; each new event replaces it,
        /// dropping any steps left in the old one.
        /// </summary>
        ContinuesPath path;
        CanvasGroup canvas;

        void Awake()
        {
            canvas = gameObject.GetComponent<CanvasGroup>();
            // Starts fully transparent, so the banner only appears through the fade-in.
            canvas.alpha = 0;
        }

        void Start ()
        {
            BindEvent("show_killer_banner_info", OnSetKillerInfoBanner);
        }

        void Update()
        {
            if (path != null)
                path.Update();
        }

        /// <summary>
        /// Picks one of three captions. The local player's own ID gives "suicide", any other
        /// non-zero ID gives "killed_by" plus the nickname, and a null killer or ID 0 gives
        /// "accident".
        /// </summary>
        void SetKillerText(BasePlayer killer)
        {
            // Cleared first so the suicide and accident cases show no leftover name from an
            // earlier banner.
            killerName.text = string.Empty;
            if (killer != null && killer.ID == Main.Instance.PhotonClient.LocalPlayer.ID)
                killedBy.text = L._("suicide");
            else
                if (killer != null && killer.ID != 0)
                {
                    killedBy.text = L._("killed_by");
                    killerName.text = killer.NickName;
                }
                else
                    killedBy.text = L._("accident");
        }

        void OnSetKillerInfoBanner(DalriVex.FSM.ZEventArgs args)
        {
            var endgameCounterShown = Main.Instance.Data.GetBool("endgame_counter_state");
            if (endgameCounterShown)
            {
                // Dropping the path halts any banner animation mid-step, since Update then has
                // nothing to advance.
                path = null;
                canvas.alpha = 0;
                // The discarded animation's last step would have cleared the showing state.
                Main.Instance.Data.Set("killer_info_showing_state", false);

                return;
            }

            Main.Instance.Data.Set("killer_info_showing_state", true);

            // Args[0] must be a DeathInfo; any other type makes this cast throw
            // InvalidCastException.
            var info = (DeathInfo)args.Args[0];
            var stuffId = info.StuffWeaponId;
            // Takes the first weapon whose StuffId matches; when none matches, noWeaponIcon is
            // shown.
            var weapon =  StuffManager.Instance.Weapons.FirstOrDefault(a => a.StuffId == stuffId);
            icon.sprite = weapon == null ? noWeaponIcon : weapon.Icon;

            headshot.SetActive(info.BodyPart == BodyPartEnum.Head);
            SetKillerText(info.Killer);
            path = new ContinuesPath();
            path.Add((p) =>
            {
                var t = 0.5f;
                // Example: at DeltaF 0.25, f is 0.5 and alpha is 0.5; from DeltaF 0.5 on, f is 1
                // and the step ends at full opacity.
                var f = Mathf.Clamp01(p.DeltaF / t);
                if (f < 1)
                {
                    canvas.alpha = f;
                    return Statuses.Wait;
                }

                canvas.alpha = 1;
                return Statuses.Next;
            });
            path.Add((p) =>
            {
                if (p.DeltaF < 3)
                    return Statuses.Wait;
                
                return Statuses.Next;
            });
            path.Add((p) =>
            {
                // When the weapon select panel is not shown, the banner disappears at once instead
                // of fading.
                var weaponPanelIsShow = Model.GetBool("weapon_select_panel_state");
                if (!weaponPanelIsShow)
                {
                    canvas.alpha = 0;
                    Main.Instance.Data.Set("killer_info_showing_state", false);
                    return Statuses.Next;
                }

                var t = 0.5f;
                var f = Mathf.Clamp01(p.DeltaF / t);
                if (f < 1)
                {
                    // Fades from 1 to 0 over the same 0.5 span as the fade-in.
                    canvas.alpha = 1 - f;
                    return Statuses.Wait;
                }

                canvas.alpha = 0;
                Main.Instance.Data.Set("killer_info_showing_state", false);
                return Statuses.Next;
            });
        }
    }
}
