/*
 * Ragdoll variants; Default is 0 and so the value of unset fields.
 */
namespace DalriVex.FlatArmy
{
    public enum RagdollTypeEnum
    {
        Default,
        RocketHead,
        Decapitation,
        WeakBones,
        Beef
    }
}
