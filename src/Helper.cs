// The game's helper functions: enum lists, layer masks, rarity colours, debug text, small object updates.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public static partial class Helper
    {
        public static void AddNewOnly<T>(this List<T> list, T item)
        {
            // Uses Contains, so equality is the type's Equals and each call scans the whole list.
            if (!list.Contains(item))
                list.Add(item);
        }

        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Distinct drops repeats, so enum members that share a value appear once.
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct();
        }

        public static WeaponSlotEnum[] GetActualWeaponSlots()
        {
            // The slots a player carries items in; the explosive belt comes from a perk, not from an item.
            return new[] { WeaponSlotEnum.Primary, WeaponSlotEnum.Melee, WeaponSlotEnum.Grenade };
        }

        /// <summary>
        /// The damage types of the weapons a player owns and picks from.
        /// </summary>
        public static DamageTypeEnum[] GetWeaponTypes()
        {
            return new[] { DamageTypeEnum.Rifle, DamageTypeEnum.Shotgun, DamageTypeEnum.Sniper, DamageTypeEnum.Launcher, DamageTypeEnum.Melee };
        }

        public static bool IsExplosiveDamageType(DamageTypeEnum type)
        {
            // Among the weapon types only Launcher counts; the other explosive types are thrown,
            // placed or perk damage.
            return type == DamageTypeEnum.Launcher || type == DamageTypeEnum.HandGrenade || type == DamageTypeEnum.LandMine || type == DamageTypeEnum.NovaStrikeOrExplosiveBelt;
        }

        public static Sprite GetCurrencyIcon(CurrencyEnum type)
        {
            // The path uses the lower-cased member name, so each member needs a sprite of that
            // name under Resources/Textures/Currency.
            return Resources.Load<Sprite>("Textures/Currency/" + type.ToString().ToLower());
        }

        public static Color GetRarityColor(Rarity rarity, float alpha = 1f)
        {
            // Uncommon is green and Rare blue; every other value falls through to light grey.
            switch (rarity)
            {
                case Rarity.Uncommon: return new Color(0.3f, 0.85f, 0.3f, alpha);
                case Rarity.Rare: return new Color(0.3f, 0.55f, 1f, alpha);
                default: return new Color(0.85f, 0.85f, 0.85f, alpha);
            }
        }

        public static string ToRGBHex(Color color)
        {
            // Each channel becomes 0..255 by rounding and clamping, and alpha is left out.
            // Example: (1, 0.5, 0) gives FF, 128 as 80, and 00, so "FF8000".
            Func<float, int> toByte = c => Mathf.Clamp(Mathf.RoundToInt(c * 255f), 0, 255);
            return string.Format("{0:X2}{1:X2}{2:X2}", toByte(color.r), toByte(color.g), toByte(color.b));
        }

        public static int GetLayerMask(params LayerEnum[] layers)
        {
            // Sets bit n for a layer of number n: layers 8 and 9 give 256 | 512 = 768, and no
            // layers give 0.
            return layers.Aggregate(0, (mask, layer) => mask | (1 << (int)layer));
        }

        public static bool IsOnLayer(GameObject obj, LayerEnum layer)
        {
            // Matches one layer number exactly, not a mask.
            return obj.layer == (int)layer;
        }

        public static T GetRandomValue<T>(IList<T> values)
        {
            // The int form of Range excludes its upper end, so indices run 0..Count-1; the list
            // must not be empty.
            return values[UnityEngine.Random.Range(0, values.Count)];
        }

        /// <summary>
        /// Puts the transform on the world plane z under the screen rect's position, sized to the rect's width.
        /// </summary>
        public static void ScreenToWorld(Transform transform, Rect rect, float z)
        {
            var camera = Camera.main;
            // ScreenToWorldPoint takes z as a distance from the camera, so the plane's z is made
            // relative to the camera's z.
            var depth = z - camera.transform.position.z;
            var position = camera.ScreenToWorldPoint(new Vector3(rect.x, rect.y, depth));
            var edge = camera.ScreenToWorldPoint(new Vector3(rect.x + rect.width, rect.y, depth));
            transform.position = new Vector3(position.x, position.y, z);
            // The uniform scale equals the world width of the rect: if its pixel width spans 2
            // units at that depth, the scale becomes (2, 2, 2).
            transform.localScale = Vector3.one * Vector3.Distance(position, edge);
        }

        public static void UpdateActive(GameObject obj, bool state)
        {
            // Assigns only when the value differs, so repeated calls each frame write nothing; the
            // two methods below follow the same rule.
            if (obj.activeSelf != state)
                obj.SetActive(state);
        }

        public static void UpdateEnabled(Renderer renderer, bool state)
        {
            if (renderer.enabled != state)
                renderer.enabled = state;
        }

        public static void UpdateLocalScale(Transform transform, Vector3 scale)
        {
            if (transform.localScale != scale)
                transform.localScale = scale;
        }

        public static string ToStringCustom<T>(IEnumerable<T> items, string separator)
        {
            // Convert.ToString turns null items into empty strings, so "a", null, "b" joined with
            // "," gives "a,,b".
            return string.Join(separator, items.Select(i => Convert.ToString(i)).ToArray());
        }

        public static string ToStringCustomDict<TKey, TValue>(IDictionary<TKey, TValue> dict)
        {
            // Each pair becomes "key: value", joined by ", ", for example "hp: 10, ammo: 5".
            return ToStringCustom(dict.Select(p => p.Key + ": " + p.Value), ", ");
        }

        /// <summary>
        /// Every public field and property of the object as "Name: value" lines.
        /// </summary>
        public static string ToStringFull(object obj)
        {
            var type = obj.GetType();
            var fields = type.GetFields().Select(f => f.Name + ": " + f.GetValue(obj));
            // Indexers are left out because GetValue with no index arguments cannot read them;
            // write-only properties are dropped by CanRead.
            var properties = type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).Select(p => p.Name + ": " + p.GetValue(obj, null));
            // The type name comes first, then one line per field, followed by one per property.
            return type.Name + "\n" + ToStringCustom(fields.Concat(properties), "\n");
        }
    }
}
