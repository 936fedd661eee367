/*
 * A serializable struct of two Vector3 fields, center and size, that Unity can save.
 */
#region using

using UnityEngine;

#endregion

namespace DalriVex.FlatArmy
{
    [System.Serializable]
    public struct Voidzone
    {
        public Vector3 center;
        public Vector3 size;
    }
}
