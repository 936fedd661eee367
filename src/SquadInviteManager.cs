/*
 * Only holds a serialized friend row prefab; it has no behaviour.
 */
using DalriVex.FSM;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class SquadInviteManager : MonoBehaviour
    {
        [SerializeField] private FriendInfo prefabLine;
    }
}
