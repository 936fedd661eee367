/*
 * Internal contract for selector entries: an icon, a string key and display text.
 */
#region using

using UnityEngine;

#endregion

namespace DalriVex.FlatArmy
{
    internal interface ISelectorItem
    {
        Sprite SelectorIcon { get; }
        string SelectorKey { get; }

        string DisplayText { get; }
    }
}
