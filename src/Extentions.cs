// Extension methods of the game on XML nodes, transforms, components, vectors, canvas groups and flags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public static class Extentions
    {
        /// <summary>
        /// A missing attribute, or a node with no attribute collection such as a text node, yields
        /// def; an attribute that is present but empty yields its empty value, not def.
        /// </summary>
        public static string GetAttrStr(this XmlNode node, string name, string def = null)
        {
            var attr = node.Attributes == null ? null : node.Attributes[name];
            return attr == null ? def : attr.Value;
        }

        public static int GetAttrInt(this XmlNode node, string name, int def = 0)
        {
            // Missing or empty gives def; any other text must be an invariant-culture integer,
            // since int.Parse throws on anything else.
            var value = node.GetAttrStr(name);
            return string.IsNullOrEmpty(value) ? def : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public static float GetAttrFloat(this XmlNode node, string name, float def = 0f)
        {
            // Same rule as GetAttrInt with invariant float parsing, so "1.5" reads as 1.5 whatever
            // the device's culture.
            var value = node.GetAttrStr(name);
            return string.IsNullOrEmpty(value) ? def : float.Parse(value, CultureInfo.InvariantCulture);
        }

        public static bool GetAttrBool(this XmlNode node, string name, bool def = false)
        {
            var value = node.GetAttrStr(name);
            // Only "1" or "true" in any letter case count as true; any other non-empty text, such
            // as "0" or "yes", gives false rather than def.
            return string.IsNullOrEmpty(value) ? def : value == "1" || value.ToLower() == "true";
        }

        public static string GetChildStr(this XmlNode node, string name)
        {
            // The child element must exist; for an optional child use TryGetChildStr, which
            // returns def instead.
            return node[name].InnerText;
        }

        public static string TryGetChildStr(this XmlNode node, string name, string def = null)
        {
            return node[name] == null ? def : node[name].InnerText;
        }

        public static float TryGetChildFloat(this XmlNode node, string name, float def = 0f)
        {
            float value;
            var text = node.TryGetChildStr(name);
            // A missing child and text that fails to parse both give def, so "abc" with def 2
            // returns 2.
            return text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : def;
        }

        /// <summary>
        /// Puts the transform under parent with a cleared local position, rotation and scale of one.
        /// </summary>
        public static void SetParentClear(this Transform transform, Transform parent)
        {
            // With worldPositionStays false and the local pose then reset, the object sits on the
            // parent's origin at the parent's scale.
            transform.SetParent(parent, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        public static IEnumerable<Transform> GetChilds(this Transform transform)
        {
            // Children are read live by index, so adding or removing children of this transform
            // while enumerating shifts or skips items.
            for (var i = 0; i < transform.childCount; i++)
                yield return transform.GetChild(i);
        }

        /// <summary>
        /// A copy of the component's object placed beside the original, active or not.
        /// </summary>
        public static T Clone<T>(this T component, bool active = true) where T : Component
        {
            return component.CloneChild(component.transform.parent, active);
        }

        public static T Clone<T>(this T component, string name) where T : Component
        {
            // Goes through Clone with its default, so the named copy is always active.
            var clone = component.Clone();
            clone.name = name;
            return clone;
        }

        public static T CloneChild<T>(this T component, Transform parent, bool active) where T : Component
        {
            // Instantiate copies the whole game object with its children and returns the matching
            // component on the copy; SetParentClear then puts it at the parent's origin, not at
            // the original's local position.
            var clone = UnityEngine.Object.Instantiate(component);
            clone.transform.SetParentClear(parent);
            clone.gameObject.SetActive(active);
            return clone;
        }

        public static bool IsZero(this Vector2 v)
        {
            // Exact comparison with no tolerance: (0, 0.0001) is not zero.
            return v.x == 0f && v.y == 0f;
        }

        public static void ChangeState(this CanvasGroup group, bool state)
        {
            // Alpha, interactable and blocksRaycasts switch together, so a hidden group takes no
            // input and lets clicks pass through.
            group.alpha = state ? 1f : 0f;
            group.interactable = state;
            group.blocksRaycasts = state;
        }

        public static bool HasFlag(long value, long flag)
        {
            // True only when every bit of flag is set, and a flag of 0 is always true. Example:
            // value 0b0110 with flag 0b0100 gives true.
            return (value & flag) == flag;
        }

        public static long SetFlag(long value, long flag, bool state)
        {
            // Example: value 0b0101, flag 0b0100 and state false give 0b0001; with state true the
            // bit is OR-ed in.
            return state ? value | flag : value & ~flag;
        }

        public static bool HasFlag<T>(this T value, T flag) where T : struct, Enum
        {
            // Both sides go through long, so enums of any underlying integer type share the bit
            // logic above.
            return HasFlag(Convert.ToInt64(value), Convert.ToInt64(flag));
        }

        public static T SetFlag<T>(this T value, T flag, bool state = true) where T : struct, Enum
        {
            // Enum.ToObject turns the long back into T, which also covers combinations that have
            // no named member.
            return (T)Enum.ToObject(typeof(T), SetFlag(Convert.ToInt64(value), Convert.ToInt64(flag), state));
        }
    }
}
