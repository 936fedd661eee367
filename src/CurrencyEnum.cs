namespace DalriVex.FlatArmy
{
    // The player's currencies; the numbers are the ids the server's data uses (an IAP of currency 2 is a gold chest).
    public enum CurrencyEnum
    {
        Tags = 1,
        Gold = 2,
    }
}
