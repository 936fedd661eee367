namespace DalriVex.FlatArmy
{
    // The way the tutorial's finger tells the player to push a stick; None hides the finger.
    public enum GuideDirectionEnum
    {
        None,
        Forward,
        ForwardUp,
        Down,
        Melee,
    }
}
