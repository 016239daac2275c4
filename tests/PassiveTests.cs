/*
 * Checks the Brood passive, where kills near the survivor build a counter buff that hatches an
 * allied void barnacle, and the Entropic Singularity settings that shape those barnacles. Each
 * test boots the plugin with config lines, plays a scripted fight through the harness, then reads
 * back the shared host event log and the live body list.
 */
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PassiveTests
    {
        /// <summary>
        /// Uses Single, so it also fails if no barnacle body is alive or if more than one is.
        /// </summary>
        private static CharacterBody Barnacle() => CharacterBody.readOnlyInstancesList.Single(b => b.name.StartsWith("VoidBarnacleBody"));

        [Fact]
        public void SixKillsNearHimHatchAWeakenedBarnacleBesideHim()
        {
            Harness.Boot();
            // Six kills at 15 m with the default radius: the counter climbs from 1 to 5, and the
            // sixth kill resets it to 0 and hatches the barnacle at that same moment.
            var run = Harness.Fight("secondary:0:0:2 run=4 enemies=6 health=100 distance=15");
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 0f }, Harness.Seen("buff", "VeldaLixBroodCounter").Select(b => b.Number("count")));
            var hatch = Harness.Seen("summon", "VoidBarnacleAllyMaster").Single();
            Assert.Equal(Harness.Seen("death").Last().Time, hatch.Time);
            Assert.Equal("Player", hatch.Text("team"));
            var at = (Vector3)hatch.Fields["at"] - run.Survivor.footPosition;
            // Only the horizontal offset is measured, so hatch height does not matter.
            Assert.InRange(new Vector3(at.x, 0f, at.z).magnitude, 4f, 8f);
            Assert.Equal(1, Barnacle().master.inventory.GetItemCount(Content.Items.Single()));
            // The default settings give the barnacle 33 percent of 160, which is 52.8 health, and
            // no regen.
            Assert.Equal(160f * 0.33f, Barnacle().maxHealth, 3);
            Assert.Equal(0f, Barnacle().regen);

            // A radius of 10 leaves enemies standing 15 m away outside it, so they still die but
            // never feed the counter.
            Harness.Boot("[Passive: Brood]", "Radius = 10");
            Harness.Fight("secondary:0:0:2 run=4 enemies=6 health=100 distance=15");
            Assert.Equal(6, Harness.Seen("death").Count);
            Assert.Empty(Harness.Seen("buff", "VeldaLixBroodCounter"));
        }

        [Fact]
        public void HatchedBarnaclesKeepTheirHealthAndRegenWhenTheConfigSaysSo()
        {
            Harness.Boot("[Passive: Brood]", "Kills Needed = 1", "[Special: Entropic Singularity]", "Barnacle Health Percent = 100", "Barnacle Regen = true");
            Harness.Fight("primary:0:0:1 run=3 enemies=1 health=10");
            Assert.Equal(160f, Barnacle().maxHealth, 3);
            Assert.Equal(2f, Barnacle().regen, 3);
        }

        [Fact]
        public void WithOneBarnacleAllowedTheOldestDiesWhenTheNextHatches()
        {
            Harness.Boot("[Passive: Brood]", "Kills Needed = 0", "[Special: Entropic Singularity]", "Max Barnacles = 1");
            Harness.Fight("secondary:0:0 run=3 enemies=2 health=10 distance=15");
            var hatches = Harness.Seen("summon", "VoidBarnacleAllyMaster");
            Assert.Equal(2, hatches.Count);
            // The oldest barnacle's true kill has the same timestamp as the second hatch, which
            // leaves one barnacle body alive.
            Assert.Equal(hatches[1].Time, Harness.Seen("truekill", "VoidBarnacleAllyMaster").Single().Time);
            Assert.Single(CharacterBody.readOnlyInstancesList, b => b.name.StartsWith("VoidBarnacleBody"));
        }
    }
}
