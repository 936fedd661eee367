// Layer tests in the extension form that Bullet and Charge call (hit.IsOnLayer, gameObject.IsOnLayer).
using UnityEngine;

namespace DalriVex.FlatArmy
{
    public static class LayerExtentions
    {
        public static bool IsOnLayer(this GameObject obj, LayerEnum layer)
        {
            return Helper.IsOnLayer(obj, layer);
        }

        public static bool IsOnLayer(this RaycastHit hit, LayerEnum layer)
        {
            return Helper.IsOnLayer(hit.transform.gameObject, layer);
        }
    }
}
