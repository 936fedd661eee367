/*
 * Base class for on-screen controls that receives Unity EventSystem pointer callbacks and keeps
 * two flags. isPressed turns on at pointer down and isDrag on any drag, and pointer up clears
 * both. Enter, exit and click are empty virtual hooks for subclasses, which reach the input
 * singleton through InGameInput.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DalriVex.FSM;

namespace DalriVex.FlatArmy
{
    public class InGameButtonControl : BaseBindableBehaviour,
        IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler
    {
        protected bool isPressed;
        protected bool isDrag;

        protected InGameInputControl InGameInput
        {
            get
            {
                // Read on every access, so it always returns whatever InGameInputControl.Instance
                // holds at that moment.
                return InGameInputControl.Instance;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            isPressed = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            isDrag = false;
            isPressed = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            isDrag = true;
        }
    }
}
