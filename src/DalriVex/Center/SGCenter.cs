// Settings of the DalriVex center services (purchases, promo) and the device's center user id.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.Center
{
    public class SGCenter
    {
        public static readonly SGCenter instance = new SGCenter();

        public IapSettings iapSettings = new IapSettings();
        public CenterSettings sgCenterSettings = new CenterSettings();

        public string UserId
        {
            get
            {
                if (!PlayerPrefs.HasKey("sg_center_uid"))
                    PlayerPrefs.SetString("sg_center_uid", Guid.NewGuid().ToString("N"));
                return PlayerPrefs.GetString("sg_center_uid");
            }
        }

        public class IapSettings
        {
            // The store's licence key is not part of the code; purchases stay unverified without it.
            public string androidPublicKey = string.Empty;
            // The store's product names (stuff.xml's iap product_id), each sold as Bundle.identifier + "." + name.
            public List<string> products = new List<string> { "gold_100", "gold_550", "gold_1200", "ultrakillgpstarterpack", "ultrakillgpassault" };
        }

        public class CenterSettings
        {
            public string appSgCenterKey = "flatarmy";
        }
    }
}
