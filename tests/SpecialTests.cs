/*
 * Checks the charged Entropic Singularity special. The length of the hold picks a numbered tier,
 * which sets damage, speed and flash size. Higher tiers splatter into seekers and artillery, and
 * the top tier digs in and then bursts. Kills can be vaporized, and no other skill starts while
 * the charge is held. Fights are scripted through the harness and read back from the shared host
 * log.
 */
using System.Linq;
using Example;
using StandIn;
using Xunit;

namespace Tests
{
    public class SpecialTests
    {
        /// <summary>
        /// Single requires exactly one singularity projectile per fight, whatever its tier number.
        /// </summary>
        private static Event Throw() => Harness.Seen("fire").Single(e => e.Name.StartsWith("VeldaLixSingularity"));

        [Fact]
        public void SingularityThrowsTheTierItsChargeReachedWithTheReleaseFlash()
        {
            Harness.Boot();
            // A 3 s hold reaches tier 3, so the thrown projectile has that tier in its name.
            Harness.Fight("special:0:0:3 run=4 enemies=3 health=10000");
            var thrown = Throw();
            Assert.Equal("VeldaLixSingularity3", thrown.Name);
            Assert.InRange(thrown.Number("damage"), 205f, 211f);
            Assert.InRange(thrown.Number("speed"), 27.5f, 28.1f);
            var flash = Harness.Seen("effect", "VoidSurvivorMegaBlasterMuzzleflash").Single();
            Assert.Equal(thrown.Time, flash.Time);
            // The release flash fires at the same moment as the throw, with a scale near 5.45 for
            // this tier.
            Assert.InRange(flash.Number("scale"), 5.4f, 5.5f);

            // Let go before it is ready: it is thrown at the minimum charge, once ready.
            Harness.Boot();
            // A 0.2 s hold is below the minimum charge, so tier 1 is thrown once charging reaches
            // it, at about 1 s.
            Harness.Fight("special:0:0:0.2 run=3 enemies=3 health=10000");
            thrown = Throw();
            Assert.Equal("VeldaLixSingularity1", thrown.Name);
            Assert.InRange(thrown.Number("damage"), 120f, 122f);
            Assert.InRange(thrown.Number("speed"), 31.8f, 32f);
            Assert.InRange(thrown.Time, 1f, 1.1f);
        }

        [Fact]
        public void SingularityImpactSplattersIntoSeekersAndArtillery()
        {
            Harness.Boot();
            Harness.Fight("special:0:0:5 run=9 enemies=3 health=10000");
            var thrown = Throw();
            Assert.Equal("VeldaLixSingularity5", thrown.Name);
            var blast = Harness.Seen("blast", "VeldaLixSingularity5").Single();
            // Tier 5 lands with a 19 m blast, and at that same moment releases 10 seekers, 3
            // artillery orbs and a splat of scale 6.
            Assert.Equal(19f, blast.Number("radius"));
            Assert.Equal(10, Harness.Seen("fire", "VeldaLixSeeker").Count(s => s.Time == blast.Time));
            Assert.Equal(3, Harness.Seen("fire", "VeldaLixBarrageOrb").Count(s => s.Time == blast.Time));
            Assert.Equal(6f, Harness.Seen("effect", "VeldaLixBroodSplat").Single(s => s.Time == blast.Time).Number("scale"));
        }

        [Fact]
        public void FullyChargedSingularityDigsInSpraysThenBursts()
        {
            Harness.Boot();
            Harness.Fight("special:0:0:9 run=16 enemies=3 health=100000");
            var blasts = Harness.Seen("blast", "VeldaLixSingularity9");
            var landing = blasts.First();
            // Tier 9 first lands with a 30 m blast.
            Assert.Equal(30f, landing.Number("radius"));
            Assert.InRange(landing.Number("damage"), 238f, 241f);
            var burst = blasts.Last(b => b.Number("radius") == 30f);
            Assert.InRange(burst.Time - landing.Time, 3.98f, 4.04f);
            // Four seconds later a second 30 m blast deals about twice the landing damage: 476 to
            // 481, against 238 to 241.
            Assert.InRange(burst.Number("damage"), 476f, 481f);
            // Between the two big blasts come smaller blasts under 10 m and 10 to 24 seekers; the
            // final burst adds 16 seekers and 6 artillery orbs.
            Assert.Contains(blasts, b => b.Time > landing.Time && b.Time < burst.Time && b.Number("radius") < 10f);
            Assert.InRange(Harness.Seen("fire", "VeldaLixSeeker").Count(s => s.Time > landing.Time && s.Time < burst.Time), 10, 24);
            Assert.Equal(16, Harness.Seen("fire", "VeldaLixSeeker").Count(s => s.Time == burst.Time));
            Assert.Equal(6, Harness.Seen("fire", "VeldaLixBarrageOrb").Count(s => s.Time == burst.Time));
        }

        [Fact]
        public void TheOrbsKillsAreVaporizedButNotAChampionsOrWithItOff()
        {
            Harness.Boot();
            var run = Run.Start(Run.Parse("special:0:0:3 run=5 enemies=3 health=50".Split(' ')));
            // Making the first enemy a champion exempts it: with 50 health all three die, but only
            // the other two are vaporized and show the execute effect.
            run.Enemies[0].isChampion = true;
            run.Finish();
            var deaths = Harness.Seen("death");
            Assert.Equal(new[] { "Enemy1", "Enemy2", "Enemy3" }, deaths.Select(d => d.Name));
            Assert.Equal(new[] { false, true, true }, deaths.Select(d => d.Fields.ContainsKey("vaporized")));
            Assert.Equal(2, Harness.Seen("effect", "CritGlassesVoidExecuteEffect").Count);

            // With the Visuals option turned off, no death is marked as vaporized.
            Harness.Boot("[Visuals]", "Vaporize Kills = false");
            Harness.Fight("special:0:0:3 run=5 enemies=3 health=50");
            Assert.Equal(3, Harness.Seen("death").Count);
            Assert.DoesNotContain(Harness.Seen("death"), d => d.Fields.ContainsKey("vaporized"));
        }

        [Fact]
        public void NoOtherSkillStartsWhileTheSingularityCharges()
        {
            Harness.Boot();
            Harness.Fight("special:0:0:3 utility:1:1:3 run=5 enemies=1");
            var rift = Harness.Seen("skill", "VeldaLixVoidRift").Single();
            // A rift requested during the charge waits for the throw and then starts within 0.1 s
            // of it.
            Assert.InRange(rift.Time, Throw().Time, Throw().Time + 0.1f);

            Harness.Boot();
            Harness.Fight("special:0:0:3 utility:0:1:2.5 run=5 enemies=1");
            // Void Step, requested while still charging, also starts no earlier than the throw.
            Assert.True(Harness.Seen("skill", "VeldaLixVoidStep").Single().Time >= Throw().Time);
        }
    }
}
