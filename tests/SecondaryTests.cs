/*
 * Checks the secondary variants: Entropic Artillery, with three stocks, a shared restock and an
 * optional barnacle hatch on hit, and the Hive orb, which pulses seekers and then bursts. Each
 * test reads shot, blast, damage and restock events from the host log.
 */
using System.Linq;
using StandIn;
using Xunit;

namespace Tests
{
    public class SecondaryTests
    {
        [Fact]
        public void ArtilleryChainsItsThreeStocksThenRestocksThemTogether()
        {
            Harness.Boot();
            Harness.Fight("secondary:0:0:3 run=12 enemies=3 health=10000");
            var shots = Harness.Seen("fire", "VeldaLixBarrageOrb");
            Assert.Equal(3, shots.Count);
            // 90 damage is 7.5 times the level-1 damage of 12.
            Assert.All(shots, s => { Assert.Equal(90f, s.Number("damage"), 3); Assert.Equal(40f, s.Number("speed"), 3); });
            var blasts = Harness.Seen("blast", "VeldaLixBarrageOrb");
            Assert.Equal(3, blasts.Count);
            // Each blast reaches all three enemies inside its 9 m radius.
            Assert.All(blasts, b => { Assert.Equal(9f, b.Number("radius")); Assert.Equal(3f, b.Number("hits")); });
            Assert.Contains(Harness.Seen("damage", "Enemy2"), d => d.Text("type") == "Nullify/Secondary");
            var restock = Harness.Seen("restock", "VeldaLixVoidBarrage").Single();
            Assert.Equal(3f, restock.Number("stock"));
            // All three stocks return in a single restock event 8 s after the last shot, not one
            // at a time.
            Assert.InRange(restock.Time - shots.Last().Time, 7.95f, 8.05f);
        }

        [Fact]
        public void AnArtilleryBlastThatHitsCanHatchABarnacle()
        {
            Harness.Boot("[Secondary: Entropic Artillery]", "Barnacle Chance = 100");
            Harness.Fight("secondary:0:0 run=3 enemies=3 health=10000");
            var blast = Harness.Seen("blast", "VeldaLixBarrageOrb").Single();
            var summon = Harness.Seen("summon", "VoidBarnacleAllyMaster").Single();
            // With a 100 percent chance, a blast that hits something hatches a barnacle at the
            // blast's own timestamp.
            Assert.Equal(blast.Time, summon.Time);

            Harness.Boot("[Secondary: Entropic Artillery]", "Barnacle Chance = 100");
            Harness.Fight("secondary:0:0 run=4 enemies=0");
            // With no enemies there are zero hits, and without a hit no barnacle is summoned, even
            // at 100 percent.
            Assert.Equal(0f, Harness.Seen("blast", "VeldaLixBarrageOrb").Single().Number("hits"));
            Assert.Empty(Harness.Seen("summon"));
        }

        [Fact]
        public void HiveSlowsPulsesSeekersAndBurstsIntoTenMore()
        {
            Harness.Boot();
            Harness.Fight("secondary:1:0 run=6 enemies=1 distance=40 health=100000");
            var burst = Harness.Seen("blast", "VeldaLixHiveOrb").Single();
            // Seekers fired at the same timestamp form one volley, so grouping by time separates
            // the pulses from the final burst.
            var volleys = Harness.Seen("fire", "VeldaLixSeeker").GroupBy(s => s.Time).ToList();
            var pulses = volleys.Where(v => v.Key < burst.Time).ToList();
            Assert.True(pulses.Count >= 2);
            Assert.All(pulses, p => Assert.InRange(p.Count(), 3, 7));
            // Pulses of three to seven seekers come about once a second until the burst releases
            // exactly ten.
            Assert.All(pulses.Zip(pulses.Skip(1)), p => Assert.InRange(p.Second.Key - p.First.Key, 0.98f, 1.02f));
            Assert.Equal(10, volleys.Single(v => v.Key == burst.Time).Count());
            Assert.All(volleys.SelectMany(v => v), s => Assert.Equal(24f, s.Number("damage"), 3));
        }
    }
}
