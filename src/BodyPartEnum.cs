namespace DalriVex.FlatArmy
{
    // The body part a killing hit landed on.
    public enum BodyPartEnum : byte
    {
        Unknown,
        Head,
    }
}
