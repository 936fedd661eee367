/*
 * Photon player states: offline, in a lobby, or in a game.
 */
#region using

#endregion

namespace DalriVex.FlatArmy
{
    public enum PhotonPlayerState
    {
        Offline,
        InLobby,
        InGame,
    }
}
