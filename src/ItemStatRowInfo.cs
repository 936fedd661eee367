/*
 * Animates a stat bar: SetBarValue sets a target and restarts progress, and Update moves the
 * current value toward it each frame using a circular ease-in, with progress reaching 1 after
 * about one second at barSpeed 1.
 */
namespace DalriVex.FlatArmy
{
    using UnityEngine;
    using UnityEngine.UI;
    
    public class ItemStatRowInfo : BaseBindableBehaviour
    {
        public Image BgBar;
        public Image MainBar;
        public Image BonusBar;

        public Text Label;
        public Text Value;

        /// <summary>
        /// The first value snaps the bar so a new row does not animate up from zero.
        /// </summary>
        private bool isNewRow = true;
        private float targetBarValue;
        private float currentBarValue;
        private float progress;
        private float barSpeed = 1f;
        public void SetBarValue(float newValue)
        {
            if (this.isNewRow)
            {
                this.currentBarValue = newValue;
                this.isNewRow = false;
            }

            this.targetBarValue = newValue;
            this.progress = 0;
            this.Update();
        }

        private void Update()
        {
            this.progress = Mathf.Clamp01(this.progress + Time.deltaTime * this.barSpeed);
            this.currentBarValue = Mathf.LerpUnclamped(this.currentBarValue, this.targetBarValue, Easings.CircularEaseIn(this.progress));

            // Values above 1 fill the bonus bar and shrink the main bar to 1/value, so 1.25 shows
            // the main bar at 0.8.
            if (this.currentBarValue <= 1f)
            {
                this.BonusBar.fillAmount = 0f;
                this.MainBar.fillAmount = this.currentBarValue;
            }
            else
            {
                var fill = Mathf.Clamp01(1f / this.currentBarValue);
                this.BonusBar.fillAmount = 1f;
                this.MainBar.fillAmount = fill;
            }
        }
    }
}
