using System;
using DalriVex.FlatArmy;
using UnityEngine;
using Xunit;

namespace FlatArmy.Tests
{
    public class EngineTests
    {
        [Fact]
        public void ObjectScalerPulsesOverFramesAndItsCopyKeepsItsFields()
        {
            EngineLoop.Reset();
            Type scalerType = typeof(Interval).Assembly.GetType("DalriVex.FlatArmy.ObjectScaler");
            var go = new GameObject("pulse");
            Component scaler = go.AddComponent(scalerType);
            scalerType.GetField("maxScale").SetValue(scaler, 2f);
            GameObject copy = UnityEngine.Object.Instantiate(go);

            // Update has not run before the first frame.
            Assert.Equal(1f, go.transform.localScale.x);
            // Period 1 s: the scale falls from maxScale to minScale at mid-period and climbs back.
            foreach (float expected in new[] { 1.005f, 0.01f, 1.005f, 2f })
            {
                EngineLoop.RunFrame(0.25f);
                Assert.Equal(expected, go.transform.localScale.x, 3);
                Assert.Equal(expected, copy.transform.localScale.y, 3);
            }
        }
    }
}
