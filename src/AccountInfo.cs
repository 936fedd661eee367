/*
 * Holds one account's saved data: the four SaveValue fields go through the reflection-based save
 * in BaseSaveObject, level is written and read under the "level" key here, and Place and Rating
 * are not saved.
 */
using System;
using System.Runtime.Serialization;

using DalriVex.FlatArmy;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public class AccountInfo : BaseSaveObject
    {
        public int Place;

        protected ProtectedInt level;

        [SaveValue]
        public int Id;
        [SaveValue]
        public string Nickname;
        [SaveValue]
        public string FacebookId;
        [SaveValue]
        public string FacebookName;

        public AccountInfo()
        {
            Rating = new RatingInfo();
        }

        public AccountInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Rating = new RatingInfo();
            // Runs after the base constructor has restored the SaveValue fields; a missing "level"
            // entry is logged and level gets 0.
            level = GetValue<int>("level", info);
        }

        public RatingInfo Rating { get; set; }

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("level", level.Value);
        }

    }



    public class SaveValue : Attribute
    {
    }
}
