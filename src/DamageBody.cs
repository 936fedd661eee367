// Put on a player's avatar (and the local shadow) so bullets and explosions find the player they hit.
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public class DamageBody : MonoBehaviour
    {
        public BasePlayer Player;
    }
}
