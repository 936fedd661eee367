using UnityEngine;

namespace DalriVex.FlatArmy
{
    // What the new-rank window shows: the rank reached and the currency given for it.
    public class EloRewardContent
    {
        public string DisplayText { get; set; }
        public Sprite Icon { get; set; }
        public int Tags { get; set; }
        public int Gold { get; set; }
    }
}
