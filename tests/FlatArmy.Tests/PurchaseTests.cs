// Billing: an in-app purchase bought through SGIAP gets the store's unpaid answer and gives nothing.
using System.Linq;
using DalriVex;
using DalriVex.Center;
using DalriVex.FlatArmy;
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

            // The store lists the game's products with their prices; the purchase reaches it and answers unpaid.
            new GameObject("SGIAP").AddComponent<SGIAP>();
            EngineLoop.RunFrame(0.02f);
            bool? paid = null;
            iap.Purchase(ok => paid = ok);

            Assert.Equal(SGCenter.instance.iapSettings.products.Count, SGIAP.GetProducts().Count());
            Assert.False(paid);
            Assert.Equal(gold, CharacterData.Instance.GetCurrency(CurrencyEnum.Gold));
        }
    }
}
