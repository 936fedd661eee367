// A float kept in memory as its bits XOR-ed with a random key, so memory scanners don't find the plain value.
using System;

namespace DalriVex.FlatArmy
{
    [Serializable]
    public class ProtectedFloat
    {
        private readonly ProtectedInt bits = new ProtectedInt();

        public ProtectedFloat() : this(0f)
        {
        }

        public ProtectedFloat(float value)
        {
            Value = value;
        }

        public float Value
        {
            get { return BitConverter.Int32BitsToSingle(bits.Value); }
            set { bits.Value = BitConverter.SingleToInt32Bits(value); }
        }

        public static implicit operator float(ProtectedFloat p)
        {
            return p.Value;
        }

        public static implicit operator ProtectedFloat(float value)
        {
            return new ProtectedFloat(value);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
