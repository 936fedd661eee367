/*
 * Reports whether a value is a primitive or a string. Decimal and enum values return false, and a
 * null value throws.
 */
using System;

namespace DalriVex.FSM
{
    public static class Utils
    {
        public static bool IsSimpleType(this object t)
        {
            var type = t.GetType();

            return
                type.IsPrimitive ||
                type.Equals(typeof(string));
        }
    }
}
