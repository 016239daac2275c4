/*
 * Checks the three special alternates. Hatchling Volley lances latch on, deal damage over time and
 * hatch barnacles. The Void Garden bubble pulses damage and healing, spawns void camps and
 * collapses when a new one replaces it. The Brood Seed is fed by nearby kills until it hatches a
 * large barnacle that charges and lobs artillery, with at most three alive at once. Tests set
 * config to force chances and shorten timers, then compare event timestamps from the shared host
 * log.
 */
using System.Linq;
using Example;
using RoR2;
using StandIn;
using Xunit;

namespace Tests
{
    public class SpecialAltTests
    {
        [Fact]
        public void VolleyLancesLatchOnEatAtTheirVictimAndHatchWhenTheyRunOut()
        {
            Harness.Boot("[Special Alt: Hatchling Volley]", "Barnacle Chance = 100");
            Harness.Fight("special:1:0:1 run=12 enemies=1 health=5000");
            var lances = Harness.Seen("fire", "VeldaLixHatchlingLance");
            // There are three lances, each dealing 12, which is 100 percent of the level-1 damage
            // of 12.
            Assert.Equal(3, lances.Count);
            Assert.All(lances, l => { Assert.Equal(12f, l.Number("damage"), 3); Assert.Equal(60f, l.Number("speed"), 3); });
            // The infested count rises to 3 as each lance latches on, then drops by one as each
            // lance runs out.
            Assert.Equal(new[] { 1f, 2f, 3f, 2f, 1f, 0f }, Harness.Seen("buff", "VeldaLixInfested").Select(b => b.Number("count")));
            var ticks = Harness.Seen("damage", "Enemy1").Where(d => d.Text("via") == "VeldaLixBody").ToList();
            // Each tick deals 2.4, which is 20 percent of 12.
            Assert.All(ticks, t => Assert.Equal(2.4f, t.Number("amount"), 3));
            // All three latched lances tick inside the same half-second window.
            Assert.Equal(3, ticks.Count(t => t.Time > 5f && t.Time < 5.5f));
            var hatches = Harness.Seen("summon", "VoidBarnacleAllyMaster");
            Assert.Equal(3, hatches.Count);
            // Hatches pair with impacts in order, each coming about 10 s after its lance landed.
            Assert.All(hatches.Zip(Harness.Seen("impact", "VeldaLixHatchlingLance")), p => Assert.InRange(p.First.Time - p.Second.Time, 9.98f, 10.04f));
        }

        [Fact]
        public void VolleyLatchesHatchAtOnceWhenTheirVictimDies()
        {
            Harness.Boot("[Special Alt: Hatchling Volley]", "Barnacle Chance = 100");
            // With 18 health the victim dies about a second after the lance lands, and the
            // barnacle hatches at the moment of death instead of waiting for the latch to run out.
            Harness.Fight("special:1:0 run=4 enemies=1 health=18");
            var death = Harness.Seen("death", "Enemy1").Single();
            Assert.Equal(death.Time, Harness.Seen("summon", "VoidBarnacleAllyMaster").Single().Time);
            Assert.InRange(death.Time - Harness.Seen("impact", "VeldaLixHatchlingLance").Single().Time, 0.9f, 1.1f);
        }

        [Fact]
        public void GardenBubbleHurtsEnemiesAndHealsItsOwnerInside()
        {
            Harness.Boot();
            var run = Run.Start(Run.Parse("special:2:0 run=8 enemies=3 distance=15 health=5000".Split(' ')));
            // Health is lowered before the fight so the garden's heals have missing health to
            // restore.
            run.Survivor.healthComponent.health = 100f;
            run.Finish();
            var seed = Harness.Seen("fire", "VeldaLixGardenSeed").Single();
            var pulses = Harness.Seen("blast", "VeldaLixGardenSeed");
            // The bubble starts pulsing 3 s after the seed is fired, then pulses every 0.5 s.
            Assert.InRange(pulses[0].Time - seed.Time, 3f, 3.04f);
            Assert.All(pulses, p => { Assert.Equal(22.5f, p.Number("radius")); Assert.Equal(1.2f, p.Number("damage"), 3); Assert.Equal(3f, p.Number("hits")); });
            Assert.All(pulses.Zip(pulses.Skip(1)), p => Assert.InRange(p.Second.Time - p.First.Time, 0.47f, 0.53f));
            var heals = Harness.Seen("heal", "VeldaLixBody");
            // Each damage pulse is matched by one heal of 1.4 on the owner.
            Assert.Equal(pulses.Count, heals.Count);
            Assert.All(heals, h => Assert.Equal(1.4f, h.Number("amount"), 3));
            Assert.Equal(14, Harness.Seen("spawn").Count(s => s.Name.StartsWith("VeldaLixVoidCamp")));
        }

        [Fact]
        public void ANewGardenCollapsesTheOldOneAndItsBarnaclesWither()
        {
            // A cooldown of 1 lets the second seed be thrown at 8 s, and a fixed 0.5 s hatch
            // interval makes the number of hatches before the collapse predictable.
            Harness.Boot("[Special Alt: Void Garden]", "Cooldown = 1", "Hatch Interval Min = 0.5", "Hatch Interval Max = 0.5");
            Harness.Fight("special:2:0 special:2:8 run=18 enemies=0");
            // The firing of the second seed marks the moment the first garden collapses.
            var collapse = Harness.Seen("fire", "VeldaLixGardenSeed")[1];
            var hatched = Harness.Seen("summon", "VoidBarnacleAllyMaster").Where(s => s.Time <= collapse.Time).ToList();
            Assert.Equal(5, hatched.Count);
            var withered = Harness.Seen("death", "VoidBarnacleBody");
            Assert.Equal(5, withered.Count);
            // All five barnacles hatched by the old garden die about 5 s after the collapse.
            Assert.All(withered, d => Assert.InRange(d.Time - collapse.Time, 4.9f, 5.1f));
        }

        [Fact]
        public void KillsNearTheBroodSeedFeedItUntilItHatchesALargeBarnacle()
        {
            Harness.Boot();
            // The seed is planted first, then the artillery kills six enemies near it.
            Harness.Fight("special:3:0 secondary:0:3:2 run=12 enemies=6 health=100 distance=15");
            var seed = Harness.Seen("fire", "VeldaLixBroodSeed").Single();
            var kills = Harness.Seen("death").Where(d => d.Time > seed.Time).ToList();
            Assert.Equal(6, kills.Count);
            // Each kill sends one essence toward the seed.
            Assert.Equal(6, Harness.Seen("fire", "VeldaLixEssence").Count);
            var hatch = Harness.Seen("summon", "VeldaLixBroodBarnacleMaster").Single();
            Assert.Equal("VeldaLixBroodBarnacleBody", hatch.Text("body"));
            // The large barnacle has its own body type and is summoned at scale 2.
            Assert.Equal(2f, hatch.Number("scale"));
            // six kills take the 60 s off; the hatch waits a second for the last essence to fly in
            Assert.InRange(hatch.Time - kills.Last().Time, 0.98f, 1.04f);
        }

        [Fact]
        public void LargeBarnacleChargesItsHeldShotThenLobsArtillery()
        {
            // A 1 s hatch time leaves most of the 8 s fight for the barnacle's attack cycle.
            Harness.Boot("[Special Alt: Brood Seed]", "Hatch Time = 1");
            Harness.Fight("special:3:0 run=8 enemies=1 health=100000");
            var charges = Harness.Seen("crossfade", "VeldaLixBroodBarnacleBody");
            Assert.Equal("Gesture/ChargeFire", charges[0].Text("state"));
            // The charge gesture lasts 1.6 s and the first shot comes when it ends; later shots
            // follow about 3 s apart.
            Assert.Equal(1.6f, charges[0].Number("duration"), 3);
            var held = Harness.Seen("spawn", "VoidBarnacleChargeVfx");
            Assert.Equal("MuzzleMouth", held[0].Text("parent"));
            Assert.Contains(Harness.Seen("sound", "Play_voidBarnacle_m1_chargeUp"), s => s.Time == charges[0].Time);
            var shots = Harness.Seen("fire", "VeldaLixBarrageOrb").Where(f => f.Text("by") == "VeldaLixBroodBarnacleBody").ToList();
            Assert.True(shots.Count >= 2);
            Assert.InRange(shots[0].Time - charges[0].Time, 1.58f, 1.62f);
            Assert.InRange(shots[1].Time - shots[0].Time, 2.98f, 3.06f);
            Assert.All(shots, s => Assert.Equal(84f, s.Number("damage"), 3));
            // The muzzle flash at scale 4 and the Fire gesture happen at the same moment as the
            // first shot.
            Assert.Contains(Harness.Seen("effect", "VoidBarnacleMuzzleflash"), e => e.Time == shots[0].Time && e.Number("scale") == 4f);
            Assert.Contains(Harness.Seen("crossfade", "VeldaLixBroodBarnacleBody"), c => c.Time == shots[0].Time && c.Text("state") == "Gesture/Fire");
            Assert.Contains(Harness.Seen("damage", "Enemy1"), d => d.Text("by") == "VeldaLixBroodBarnacleBody");
        }

        [Fact]
        public void AFourthLargeBarnacleKillsTheOldest()
        {
            Harness.Boot("[Special Alt: Brood Seed]", "Hatch Time = 0.5", "Cooldown = 1");
            // Four seeds thrown 2 s apart, with a 0.5 s hatch time, give four hatches within the
            // 10 s fight.
            Harness.Fight("special:3:0 special:3:2 special:3:4 special:3:6 run=10 enemies=0");
            var hatches = Harness.Seen("summon", "VeldaLixBroodBarnacleMaster");
            Assert.Equal(4, hatches.Count);
            // The fourth hatch true-kills the oldest large barnacle, which leaves three alive.
            Assert.Equal(hatches[3].Time, Harness.Seen("truekill", "VeldaLixBroodBarnacleMaster").Single().Time);
            Assert.Equal(3, CharacterBody.readOnlyInstancesList.Count(b => b.name.StartsWith("VeldaLixBroodBarnacleBody")));
        }
    }
}
