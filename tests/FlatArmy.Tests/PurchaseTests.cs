// Billing: an in-app purchase bought through SGIAP gets the store's unpaid answer and gives nothing.
using System.Collections.Generic;
using System.Linq;
using DalriVex;
using DalriVex.Center;
using DalriVex.FlatArmy;
using Prime31;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class PurchaseTests
    {
        [Fact]
        public void UnpaidPurchaseLeavesGoldUnchanged()
        {
            Game.NewCharacter(CombatModeEnum.Online);
            var iap = StuffManager.Instance.IAPs.First(o => o.Type == IAPType.GoldChest);
            int gold = CharacterData.Instance.GetCurrency(CurrencyEnum.Gold);

            // The game lists the product (SGCenter) and the store knows it, so the purchase itself is what answers.
            IAP.StoreProducts = new List<IAPProduct> { new IAPProduct { productId = Bundle.identifier + "." + iap.Key, price = "4.99", currencyCode = "USD", displayPrice = "$4.99" } };
            try
            {
                new GameObject("SGIAP").AddComponent<SGIAP>();
                EngineLoop.RunFrame(0.02f);
                bool? paid = null;
                iap.Purchase(ok => paid = ok);

                Assert.Equal("$4.99", iap.DisplayPrice);
                Assert.False(paid);
                Assert.Equal(gold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
            }
            finally
            {
                IAP.StoreProducts = null;
            }
        }
    }
}
