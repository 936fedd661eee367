using System;
using System.Collections;
using System.Collections.Generic;

namespace DalriVex.FlatArmy
{
    // A new, empty profile at level 1 (the saved one is restored by the serialization constructor in CharacterData.cs).
    public partial class CharacterData
    {
        public CharacterData()
        {
            ArmoryInfo = new Armory();
            InventoryItems = new List<InventoryItem>();
            Currency = new Dictionary<CurrencyEnum, ProtectedInt>();
            foreach (var type in Helper.GetEnumValues<CurrencyEnum>())
                Currency[type] = new ProtectedInt();
            Level = 1;
            exp = new ProtectedInt();
            MaxRating = new RatingInfo();
            Profile = new ProfileInfo();
            PerkInfos = new Hashtable();
            IapsShowTime = new Hashtable();
            Created = DateTime.UtcNow;
        }
    }
}
