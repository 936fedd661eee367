namespace DalriVex.FlatArmy
{
    // A friend's status as the chat reports it.
    public enum ChatUserStatusEnum
    {
        Offline,
        Online,
        InSquad,
        InGame,
    }
}
