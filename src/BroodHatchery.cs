/*
 * Spawns barnacles on the server only. It picks a random facing along the given surface and spawns
 * a splatter there. It then summons an allied void barnacle on the owner's team, carrying one
 * BroodMarker item, and registers it with the owner's JailerBrood, which enforces the cap. It
 * returns the new master, or null when not on a server, when the owner has no master, or when the
 * summon fails.
 */
using RoR2;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VeldaLix
{
    /// <summary>
    /// Spawns an allied void barnacle for the owner on a surface, with a splatter under it, and keeps
    /// it counted in the owner's brood.
    /// </summary>
    internal static class BroodHatchery
    {
        private static GameObject barnacleMaster;

        public static CharacterMaster Hatch(CharacterBody owner, Vector3 point, Vector3 normal, float splatterSize)
        {
            if (!NetworkServer.active || !owner || !owner.master)
                return null;

            // The master prefab is loaded on first use, blocking, and reused afterwards.
            if (!barnacleMaster)
                barnacleMaster = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_DLC1_VoidBarnacle.VoidBarnacleAllyMaster_prefab).WaitForCompletion();

            // a random facing along the surface
            var forward = Vector3.ProjectOnPlane(Random.onUnitSphere, normal);
            // A random direction nearly parallel to the normal projects to almost nothing, so
            // world forward projected onto the surface is used instead (world up on a wall facing
            // forward or back).
            if (forward.sqrMagnitude < 0.01f)
                forward = JailerHive.SurfaceHeading(normal);
            var rotation = Quaternion.LookRotation(forward.normalized, normal);

            if (JailerSkillsExtra.Splatter && splatterSize > 0f)
                EffectManager.SpawnEffect(JailerSkillsExtra.Splatter, new EffectData
                {
                    origin = point,
                    rotation = rotation,
                    scale = splatterSize,
                }, true);

            // The barnacle spawns 0.2 units off the surface along its normal, on the owner's team
            // and past the team member limit. The marker item is given before the body spawns.
            var barnacle = new MasterSummon
            {
                masterPrefab = barnacleMaster,
                position = point + normal * 0.2f,
                rotation = rotation,
                summonerBodyObject = owner.gameObject,
                teamIndexOverride = owner.teamComponent.teamIndex,
                ignoreTeamMemberLimit = true,
                preSpawnSetupCallback = master => master.inventory.GiveItemPermanent(BroodMarker.Item, 1),
            }.Perform();
            if (!barnacle)
                return null;

            // The brood lives on the owner's master and is added with its first barnacle.
            var brood = owner.master.GetComponent<JailerBrood>();
            if (!brood)
                brood = owner.master.gameObject.AddComponent<JailerBrood>();
            brood.Add(barnacle);
            return barnacle;
        }
    }
}
