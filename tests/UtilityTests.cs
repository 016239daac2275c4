/*
 * Checks the utility variants. Phasic Resurgence teleports with a blast at both ends and refunds
 * cooldown for each enemy caught. Void Rift dashes once per stock and erupts where each dash
 * stops. Tests read blasts, teleports and restocks from the host log, and read the utility's
 * recharge stopwatch for the refund.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class UtilityTests
    {
        [Fact]
        public void PhasicResurgenceBlastsWhereHeLeavesAndWhereHeArrives()
        {
            Harness.Boot();
            var run = Harness.Fight("utility:0:0:0.5 run=3 enemies=3 distance=20");
            var blasts = Harness.Seen("blast", "VeldaLixBody");
            Assert.Equal(2, blasts.Count);
            Assert.All(blasts, b => { Assert.Equal(60f, b.Number("damage"), 3); Assert.Equal(12f, b.Number("radius")); });
            // Enemies stand 20 m away, so the departure blast hits none and the arrival blast
            // catches all three.
            Assert.Equal(new[] { 0f, 3f }, blasts.Select(b => b.Number("hits")));
            var landing = (Vector3)Harness.Seen("teleport", "VeldaLixBody").Single().Fields["to"];
            Assert.Equal(0f, landing.y);
            Assert.InRange(landing.z, 25f, 31f);
            // The survivor ends on the reported landing point, on the ground at y 0.
            Assert.Equal(landing, run.Survivor.footPosition);

            Harness.Boot("[Utility: Phasic Resurgence]", "Blast Radius = 5");
            Harness.Fight("utility:0:0:0.5 run=3 enemies=3 distance=20");
            Assert.All(Harness.Seen("blast", "VeldaLixBody"), b => Assert.Equal(5f, b.Number("radius")));
        }

        [Fact]
        public void EachEnemyCaughtGivesBackASecondOfTheCooldown()
        {
            // Boots with the given config, plays the same teleport fight and returns how far the
            // utility's recharge has run.
            float Stopwatch(params string[] config)
            {
                Harness.Boot(config);
                var run = Harness.Fight("utility:0:0:0.5 run=3 enemies=3 distance=20");
                return run.Survivor.GetComponent<RoR2.SkillLocator>().utility.rechargeStopwatch;
            }
            var refunded = Stopwatch();
            Assert.Equal(3f, Harness.Seen("recharge", "VeldaLixVoidStep").Single().Number("seconds"));
            // Three enemies caught at 1 s each put the stopwatch 3 s ahead of a run with the
            // refund set to 0.
            Assert.Equal(3f, refunded - Stopwatch("[Utility: Phasic Resurgence]", "Cooldown Refund Per Enemy = 0"), 3);

            Harness.Boot();
            Harness.Fight("utility:0:0:0.5 run=3 enemies=0");
            // When nobody is caught, no recharge event occurs.
            Assert.Empty(Harness.Seen("recharge"));
        }

        [Fact]
        public void VoidRiftDashesOnEachOfItsStocksAndErupts()
        {
            Harness.Boot();
            var run = Harness.Fight("utility:1:0 utility:1:0.5 run=4 enemies=2 distance=8");
            // Stock reads 1 after the first press and 0 after the second.
            Assert.Equal(new[] { 1f, 0f }, Harness.Seen("skill", "VeldaLixVoidRift").Select(s => s.Number("stock")));
            var blasts = Harness.Seen("blast", "VeldaLixBody");
            Assert.Equal(2, blasts.Count);
            Assert.All(blasts, b => { Assert.Equal(12f, b.Number("damage"), 3); Assert.Equal(9f, b.Number("radius")); Assert.Equal(2f, b.Number("hits")); });
            // 5.5 move speed x 8 dash speed x 0.5 range scale over the 0.3 s dash
            var first = (Vector3)blasts[0].Fields["at"];
            // That product is 6.6 m, so the first eruption lands between 5.9 and 7.1 m out
            // horizontally.
            Assert.InRange(new Vector3(first.x, 0f, first.z).magnitude, 5.9f, 7.1f);
            var restock = Harness.Seen("restock", "VeldaLixVoidRift").Single();
            Assert.Equal(1f, restock.Number("stock"));
            // A single stock returns, 3 s after the first press.
            Assert.InRange(restock.Time - Harness.Seen("skill", "VeldaLixVoidRift")[0].Time, 2.98f, 3.02f);
        }
    }
}
