/*
 * Plain data holder: the level reached, how many skills and maps it opens, and the items granted.
 */
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
    // What the level-up window shows.
    public class LevelUpContent
    {
        public int Level { get; set; }
        public int CountNewSkills { get; set; }
        public int CountNewMaps { get; set; }
        public List<InventoryItem> RewardItems { get; set; }
    }
}
