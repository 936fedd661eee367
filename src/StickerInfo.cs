/*
 * Selector item for a sticker type, keyed sticker_type_ plus the lowercased type name, displayed
 * as that key's localized text, with no icon.
 */
namespace DalriVex.FlatArmy
{
    using UnityEngine;

    class StickerInfo : ISelectorItem
    {
        public StickerInfo()
        {

        }
        public StickerTypeEnum Type { get; set; }

        public Sprite SelectorIcon { get { return null; } }

        public string SelectorKey { get { return "sticker_type_" + this.Type.ToString().ToLower(); } }
        public string DisplayText
        {
            get
            {
                return L._(this.SelectorKey);
            }
        }
    }
}
