// An int kept in memory XOR-ed with a random key, so memory scanners don't find the plain value.
using System;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public class ProtectedInt
    {
        /// <summary>
        /// Shared by every instance; the lock around Next is there because a System.Random must not
        /// be used from several threads at once.
        /// </summary>
        private static readonly Random random = new Random();
        private int key;
        private int stored;

        public ProtectedInt() : this(0)
        {
        }

        public ProtectedInt(int value)
        {
            Value = value;
        }

        public int Value
        {
            get { return stored ^ key; }
            // Each write draws a fresh key, so storing the same value twice leaves different bits
            // in memory. Example: value 5 with key 3 stores 6, and 6 ^ 3 reads back 5.
            set
            {
                lock (random)
                    key = random.Next();
                stored = value ^ key;
            }
        }

        public static implicit operator int(ProtectedInt p)
        {
            return p.Value;
        }

        public static implicit operator ProtectedInt(int value)
        {
            return new ProtectedInt(value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
