/*
 * Gives access to the InputField that RequireComponent places on the same GameObject, together
 * with a public label Text.
 */
namespace DalriVex.FlatArmy
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(InputField))]
    public class CustomInputField : MonoBehaviour
    {
        public InputField Input
        {
            get
            {
                return this.GetComponent<InputField>();
            }
        }
        public Text LabelText;
    }
}
