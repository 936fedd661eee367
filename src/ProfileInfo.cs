/*
 * Holds six integer counters for a profile, each tagged SaveValue, in a serializable
 * BaseSaveObject subclass whose constructors only pass through to the base.
 */
using System;
using System.Runtime.Serialization;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public class ProfileInfo : BaseSaveObject
    {
        [SaveValue]
        public int games;
        [SaveValue]
        public int kills;
        [SaveValue]
        public int deaths;
        [SaveValue]
        public int assists;
        [SaveValue]
        public int headshots;
        [SaveValue]
        public int killstreak;

        public ProfileInfo() : base()
        {
        }

        /// <summary>
        /// Matches the standard serialization constructor signature; it reads nothing itself,
        /// leaving any restoring to the base constructor.
        /// </summary>
        public ProfileInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override string ToString()
        {
            return Helper.ToStringFull(this);
        }
    }
}
