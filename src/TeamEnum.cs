namespace DalriVex.FlatArmy
{
    // A player's team number; None before one is given and in free-for-all games.
    public enum TeamEnum
    {
        None,
        Team1,
        Team2,
    }
}
