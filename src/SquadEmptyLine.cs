/*
 * A placeholder row whose button runs exactly one action, because AddAction clears the earlier
 * listeners before adding a new one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalriVex.FlatArmy {
public class SquadEmptyLine : MonoBehaviour
{
    [SerializeField] private Text label;
    [SerializeField] private Button btn;

    public void AddAction(UnityAction action) {
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(action);
    }
}
}
