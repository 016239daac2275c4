/*
 * Checks the two primary variants and orb homing. Void Blast charges and fires a single volley,
 * Void Stream fires at a steady rate while held, and the homing strength decides whether an orb
 * bends toward a target off its path. The homing test does not use a scripted fight: it fires one
 * projectile directly and then advances time.
 */
using System.Linq;
using EntityStates;
using Example;
using RoR2;
using RoR2.Projectile;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PrimaryTests
    {
        [Fact]
        public void VoidBlastChargesThenFiresItsVolleyAndRecovers()
        {
            Harness.Boot();
            var run = Harness.Fight("primary:0:0:1 run=4 enemies=2");
            var press = Harness.Seen("skill", "VeldaLixVoidBlast").Single();
            var shots = Harness.Seen("fire", "VeldaLixVoidOrb");
            Assert.Equal(5, shots.Count);
            // All five orbs leave in one volley about 1.2 s after the press.
            Assert.All(shots, s => Assert.InRange(s.Time - press.Time, 1.19f, 1.23f));
            Assert.All(shots, s => Assert.Equal(24f, s.Number("damage"), 3));
            Assert.All(shots, s => Assert.InRange(s.Number("speed"), 50f, 150f));
            Assert.Contains(Harness.Seen("damage", "Enemy1"), d => d.Text("type") == "Nullify/Primary");
            // After recovery, the Weapon state machine is back in Idle.
            Assert.IsType<Idle>(EntityStateMachine.FindByCustomName(run.Survivor.gameObject, "Weapon").state);
        }

        [Fact]
        public void VoidStreamWindsUpThenFiresSixOrbsASecondUntilReleased()
        {
            Harness.Boot();
            Harness.Fight("primary:1:0:2 run=3 enemies=2");
            var shots = Harness.Seen("fire", "VeldaLixStreamOrb");
            // The first orb comes after a wind-up of about 0.9 s; the later gaps of about 0.167 s
            // give six orbs a second.
            Assert.InRange(shots[0].Time, 0.9f, 0.98f);
            Assert.All(shots.Zip(shots.Skip(1)), p => Assert.InRange(p.Second.Time - p.First.Time, 0.15f, 0.19f));
            Assert.InRange(shots.Last().Time, 1.8f, 2.02f);
            // 9.6 is 80 percent of the level-1 damage of 12.
            Assert.All(shots, s => Assert.Equal(9.6f, s.Number("damage"), 3));
        }

        [Theory]
        [InlineData("15", true)]
        [InlineData("0", false)]
        public void HomingTurnsAnOrbTowardAnEnemyOffItsLine(string strength, bool turns)
        {
            Harness.Boot("[Primary: Void Blast]", "Homing Strength = " + strength);
            var run = Run.Start(Run.Parse(new[] { "enemies=0" }));
            // The target is 8 m to the side of the orb's straight path along z, so only a homing
            // orb lands with x above 1.
            HostAssets.SpawnPlainBody("Target", TeamIndex.Monster, 1000f, new Vector3(8f, 0f, 14f));
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = Content.Projectiles.Single(p => p.name == "VeldaLixVoidOrb"),
                position = new Vector3(0f, 2f, 0f),
                rotation = Quaternion.LookRotation(new Vector3(0f, 0.4f, 1f)),
                owner = run.Survivor.gameObject,
                damage = 24f,
                useSpeedOverride = true,
                _speedOverride = 25f,
            });
            // At speed 25 the orb covers 75 m in three seconds, far past the target 14 m ahead.
            run.Advance(3f);
            var impact = Harness.Seen("impact", "VeldaLixVoidOrb").Single();
            Assert.Equal(turns, ((Vector3)impact.Fields["at"]).x > 1f);
        }
    }
}
