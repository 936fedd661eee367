/*
 * Binds the conquest score panel to three model fields: panel visibility, a two-entry score text
 * array and the mark colours. Each change re-reads its field and updates the UI. OnDestroy resets
 * all three fields, so a later panel starts from the defaults.
 */
using UnityEngine;
using UnityEngine.UI;
using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class ConquestManager : BaseBindableBehaviour {

        public GameObject content;
        public Text redScore;
        public Text blueScore;
        public Image[] marks;

        // Use this for initialization
        void Start()
        {
            BindChangeField("teams_score_text", OnScoreChange);
            BindChangeField("team_mark_colors", OnMarksChange);
            
            BindChangeField("conquest_panel_state", OnStateChange);

            // Applies values already in the model at start; the mark colours wait for their first
            // change.
            OnStateChange();
            OnScoreChange();
        }

        void OnStateChange()
        {
            content.SetActive(Model.GetBool("conquest_panel_state", false));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();        
            // Clearing the fields after base.OnDestroy leaves no stale scores or colours for the
            // next conquest panel.
            Model.Set("conquest_panel_state", false);
            Model.Set("teams_score_text", null);
            Model.Set("team_mark_colors", null);
        }

        void OnScoreChange()
        {
            string[] scores = Model.Get<string[]>("teams_score_text");
            if (scores != null)
            {
                // Entry 0 is the red score and entry 1 the blue score.
                redScore.text = scores[0];
                blueScore.text = scores[1];
            }
            else
            {
                // With no scores, both sides show "0".
                redScore.text = "0";
                blueScore.text = "0";
            }
        }

        void OnMarksChange()
        {        
            Color[] cols = Model.Get<Color[]>("team_mark_colors");
            if(cols != null)
            {
                for(int i = 0; i < cols.Length; i++)
                {
                    marks[i].color = cols[i];
                }
            }
            else
            {
                // Null colours reset every mark to white.
                foreach(Image img in marks)
                    img.color = Color.white;
            }
        }
    }
}
