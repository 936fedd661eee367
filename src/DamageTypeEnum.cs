namespace DalriVex.FlatArmy
{
    // How a hit was dealt; weapons take it from the stuff data's "mech" number. 255 is not a type: Create reads it as "any".
    public enum DamageTypeEnum : byte
    {
        None,
        Rifle,
        Shotgun,
        Sniper,
        Launcher,
        Melee,
        HandGrenade,
        LandMine = 8,
        Healthkit,
        Accident,
        Shot,
        NovaStrikeOrExplosiveBelt,
        AssaultRifle = Rifle,
        // The monsters' claw is a melee weapon: it takes the melee slot, as the players' knives do.
        Claw = Melee,
    }
}
