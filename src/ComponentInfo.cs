/*
 * Holds a component type with values keyed by reflected properties and fields; ToString shows only
 * the type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DalriVex.FlatArmy
{
    public class ComponentInfo
    {
        public System.Type ComponentType { get; set; }
        public Dictionary<PropertyInfo, object> Properties { get; set; }
        public Dictionary<FieldInfo, object> Fields { get; set; }

        public override string ToString()
        {
            return string.Format("[ComponentInfo] {0}", ComponentType);
        }
    }
}
