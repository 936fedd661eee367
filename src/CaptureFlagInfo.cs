/*
 * Shows who owns a capture flag. SetSide turns on one of three marker objects and tints the flag
 * material. Progress is set from outside: Update hides the progress bar while Progress is zero and
 * shows it above zero. SetProgress writes Progress into the bar shader, and SetProgressSide also
 * sets the bar colour.
 */
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class CaptureFlagInfo : MonoBehaviour
    {
        public SideEnum Side { get; set; }
        public float Progress { get; set; }
        public int Team { get; set; }

        public Renderer dress;
        public Renderer progressBar;
        public GameObject markGray;
        public GameObject markBlue;
        public GameObject markRed;

        public void SetSide(SideEnum side, int team)
        {
            // The sound plays only after the first 5 seconds of the level and only when the team
            // really changes, so the first side assignment at load stays silent.
            if (Time.timeSinceLevelLoad > 5 && Team != team)
                EffectManager.PlayWorldSoundByName(gameObject, "mission/capture_flag", 1);

            Side = side;
            Team = team;
            // Resetting Progress to zero makes the next Update hide the progress bar.
            Progress = 0;

            switch(side)
            {
                case SideEnum.Ally:
                    markBlue.SetActive(true);
                    markRed.SetActive(false);
                    markGray.SetActive(false);

                    dress.material.SetColor("_color_team", new Color(0, 0.33f, 1f, 0));
                    break;
                case SideEnum.Enemy:
                    markRed.SetActive(true);
                    markBlue.SetActive(false);
                    markGray.SetActive(false);

                    dress.material.SetColor("_color_team", Color.red);
                    break;
                default:
                    markRed.SetActive(false);
                    markBlue.SetActive(false);
                    markGray.SetActive(true);

                    dress.material.SetColor("_color_team", Color.gray);
                    break;
            }
        }

        void Update()
        {
            // The enabled checks avoid writing the renderer state on every frame.
            if(Progress == 0 && progressBar.enabled)
            {
                progressBar.enabled = false;
            }
            if (Progress > 0 && !progressBar.enabled)
            {
                progressBar.enabled = true;
            }
        }

        public void SetProgress()
        {
            // The shader takes the inverse value: a Progress of 0.25 sends 0.75.
            progressBar.material.SetFloat("_progress", 1f-Progress);
        }

        public void SetProgressSide(SideEnum side)
        {

            SetProgress();

            switch (side)
            {
                case SideEnum.Ally:
                    progressBar.material.SetColor("_team_color", Color.blue);
                    break;
                case SideEnum.Enemy:
                    progressBar.material.SetColor("_team_color", Color.red);
                    break;
                // Any other side leaves the bar's previous colour in place.
                default:
                    break;
            }
        }
    }
}
