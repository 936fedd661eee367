/*
 * Draws one card in an equipment list and keeps its marks and visibility current. Awake caches the
 * RectTransform, the child named card and the main camera. AddSelectionDelegate binds an update
 * event to OnChangeSelectionEvent, which reads the supplied delegates. FixedUpdate hides the card
 * while it is far off screen.
 */
using DalriVex.FSM;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
    /// <summary>
    /// Equip list button.
    /// </summary>
	[RequireComponent(typeof(RectTransform))]
    public class EquipListButton : BaseListButton
    {
        public Image Icon;
        public Text level;
        public Text mainValue;
        public Image upgradeBg;
        public Image upgradeBar;
        public Image typeIcon;
        public List<Image> bg;
        public GameObject weaponStats;
        public GameObject armorStats;
        public GameObject infoButton;

		public GameObject content;

        public GameObject selectionImage;
        public delegate bool DSelectionState();
        private DSelectionState selectionStateDelegate;
        private DSelectionState equipedStateDelegate;

		/// <summary>
		/// Gets the rect transform.
		/// </summary>
		/// <value>The rect transform.</value>
		public RectTransform RectTransform
		{
			get;
			private set;
		}


        /// <summary>
        /// The equipped delegate is called without a null check, so it must be given; the selected
        /// one may be null. The marks are drawn once right away.
        /// </summary>
        public void AddSelectionDelegate(string updateEvent, DSelectionState equiped, DSelectionState selected)        
        {
            equipedStateDelegate = equiped;
            selectionStateDelegate = selected;
            BindEvent(updateEvent, new ActionEvent(OnChangeSelectionEvent));
            OnChangeSelectionEvent();
            
        }

        void OnChangeSelectionEvent()
        {
            selectionImage.SetActive(equipedStateDelegate());
            // Assumes bg holds at least one image; only the first one follows the equipped state.
            bg[0].enabled = equipedStateDelegate();
            if (selectionStateDelegate != null)
            {
                infoButton.SetActive(selectionStateDelegate());
            }
        }
        protected override void Awake()
		{
            
			base.Awake();
			RectTransform = transform as RectTransform;
            content = transform.FindChild("card").gameObject;
            cameraMain = Camera.main;
		}
        Camera cameraMain;
        void FixedUpdate()
        {
            var center = (Vector2)cameraMain.WorldToScreenPoint(content.transform.position);
            float halfHeight = Screen.height * 0.5f;
            // Keeps the card active while its screen y lies between minus half and one and a half
            // screen heights. At 1000 pixels high, that is between -500 and 1500.
            bool state = center.y > -halfHeight && center.y < halfHeight + Screen.height;
            if (content.activeSelf != state) 
                content.SetActive(state);
        }
	}
}
