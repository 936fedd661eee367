// Picks one of the ISelectorItems listed in the model under ValuesDataname(dataName) by the index under IndexDataname(dataName)
// (stepped by the "<dataName>_next"/"_prev" events) and stores the picked item under dataName.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalriVex.FlatArmy
{
    public class ListItemSelector : BaseBindableBehaviour
    {
        public string dataName;
        public Text label;

        public static string IndexDataname(string name)
        {
            return name + "_index";
        }

        public static string ValuesDataname(string name)
        {
            return name + "_values";
        }

        private List<ISelectorItem> Values
        {
            // as yields null when the stored value is missing or not a List<ISelectorItem>, and
            // both callers then do nothing.
            get { return Model.Get(ValuesDataname(dataName)) as List<ISelectorItem>; }
        }

        private void Start()
        {
            // Bound to both keys so that a new index or a replaced list picks the item again;
            // Select also runs once below to store an initial item.
            BindChangeField(IndexDataname(dataName), Select);
            BindChangeField(ValuesDataname(dataName), Select);
            BindEvent(dataName + "_next", () => Step(1));
            BindEvent(dataName + "_prev", () => Step(-1));
            Select();
        }

        private void Step(int delta)
        {
            var values = Values;
            if (values != null && values.Count > 0)
                Model.Set(IndexDataname(dataName), (Model.GetInt(IndexDataname(dataName)) + delta + values.Count) % values.Count);
        }

        private void Select()
        {
            var values = Values;
            if (values == null || values.Count == 0)
                return;
            // A stale index is clamped rather than wrapped: index 5 with 3 values picks the last
            // item.
            var item = values[Mathf.Clamp(Model.GetInt(IndexDataname(dataName)), 0, values.Count - 1)];
            Model.Set(dataName, item);
            if (label != null)
                label.text = item.DisplayText;
        }
    }
}
