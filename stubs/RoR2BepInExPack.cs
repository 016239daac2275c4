/*
 * Stand-in for RoR2BepInExPack's asset paths. In the pack this is a namespace of classes; the mod's files
 * reach it as GameAssetPathsBetter.X.Y with only `using RoR2BepInExPack;`, which needs a class here. Each
 * value is the key StandIn.HostAssets builds the asset for.
 */
namespace RoR2BepInExPack
{
    /// <summary>
    /// Only the few asset paths this mod reads are declared here, while the pack's generated list
    /// covers the game's assets far more widely, so a constant named elsewhere but not below fails
    /// to compile against this stub even where the pack has it.
    /// </summary>
    public static class GameAssetPathsBetter
    {
        public static class RoR2_Base_UI
        {
            public const string StandardCrosshair_prefab = "RoR2/Base/UI/StandardCrosshair.prefab";
        }
        public static class RoR2_DLC1_CritGlassesVoid
        {
            public const string CritGlassesVoidExecuteEffect_prefab = "RoR2/DLC1/CritGlassesVoid/CritGlassesVoidExecuteEffect.prefab";
        }
        public static class RoR2_DLC1_VoidBarnacle
        {
            public const string VoidBarnacleAllyMaster_prefab = "RoR2/DLC1/VoidBarnacle/VoidBarnacleAllyMaster.prefab";
            public const string VoidBarnacleBody_png = "RoR2/DLC1/VoidBarnacle/VoidBarnacleBody.png";
            public const string VoidBarnacleBody_prefab = "RoR2/DLC1/VoidBarnacle/VoidBarnacleBody.prefab";
            public const string VoidBarnacleBullet_prefab = "RoR2/DLC1/VoidBarnacle/VoidBarnacleBullet.prefab";
            public const string VoidBarnaclePrimaryFamily_asset = "RoR2/DLC1/VoidBarnacle/VoidBarnaclePrimaryFamily.asset";
        }
        public static class RoR2_DLC1_VoidCamp
        {
            public const string VoidCampGrass_prefab = "RoR2/DLC1/VoidCamp/VoidCampGrass.prefab";
            public const string VoidCampKelp_prefab = "RoR2/DLC1/VoidCamp/VoidCampKelp.prefab";
            public const string VoidCampTallGrassCluster1_prefab = "RoR2/DLC1/VoidCamp/VoidCampTallGrassCluster1.prefab";
            public const string VoidCampTallGrassCluster2_prefab = "RoR2/DLC1/VoidCamp/VoidCampTallGrassCluster2.prefab";
            public const string VoidCampTallGrassCluster3_prefab = "RoR2/DLC1/VoidCamp/VoidCampTallGrassCluster3.prefab";
            public const string VoidCamp_prefab = "RoR2/DLC1/VoidCamp/VoidCamp.prefab";
        }
        public static class RoR2_DLC1_VoidJailer
        {
            public const string VoidJailerAreaIndicator_prefab = "RoR2/DLC1/VoidJailer/VoidJailerAreaIndicator.prefab";
            public const string VoidJailerBody_prefab = "RoR2/DLC1/VoidJailer/VoidJailerBody.prefab";
            public const string VoidJailerChargeFire_prefab = "RoR2/DLC1/VoidJailer/VoidJailerChargeFire.prefab";
        }
        public static class RoR2_DLC1_VoidMegaCrab
        {
            public const string MegaCrabWhiteCannonProjectile_prefab = "RoR2/DLC1/VoidMegaCrab/MegaCrabWhiteCannonProjectile.prefab";
            public const string MegaCrabWhiteCannonStuckGhost_prefab = "RoR2/DLC1/VoidMegaCrab/MegaCrabWhiteCannonStuckGhost.prefab";
            public const string VoidMegaCrabDeathBombExplosion_prefab = "RoR2/DLC1/VoidMegaCrab/VoidMegaCrabDeathBombExplosion.prefab";
            public const string VoidMegaCrabDeathExplosion_prefab = "RoR2/DLC1/VoidMegaCrab/VoidMegaCrabDeathExplosion.prefab";
            public const string VoidMegaCrabDeathPreExplosion_prefab = "RoR2/DLC1/VoidMegaCrab/VoidMegaCrabDeathPreExplosion.prefab";
            public const string VoidMegacrabAntimatterExplosionSimple_prefab = "RoR2/DLC1/VoidMegaCrab/VoidMegacrabAntimatterExplosionSimple.prefab";
            public const string VoidMegacrabAntimatterExplosion_prefab = "RoR2/DLC1/VoidMegaCrab/VoidMegacrabAntimatterExplosion.prefab";
        }
        public static class RoR2_DLC1_VoidSurvivor
        {
            public const string ChargeMegaBlaster_asset = "RoR2/DLC1/VoidSurvivor/ChargeMegaBlaster.asset";
            public const string CrushCorruption_asset = "RoR2/DLC1/VoidSurvivor/CrushCorruption.asset";
            public const string CrushHealth_asset = "RoR2/DLC1/VoidSurvivor/CrushHealth.asset";
            public const string FireCorruptBeam_asset = "RoR2/DLC1/VoidSurvivor/FireCorruptBeam.asset";
            public const string FireCorruptDisk_asset = "RoR2/DLC1/VoidSurvivor/FireCorruptDisk.asset";
            public const string FireHandBeam_asset = "RoR2/DLC1/VoidSurvivor/FireHandBeam.asset";
            public const string PodVoidOpenSplat_prefab = "RoR2/DLC1/VoidSurvivor/PodVoidOpenSplat.prefab";
            public const string SwingMelee_asset = "RoR2/DLC1/VoidSurvivor/SwingMelee.asset";
            public const string VoidBlinkDown_asset = "RoR2/DLC1/VoidSurvivor/VoidBlinkDown.asset";
            public const string VoidBlinkMuzzleflash_prefab = "RoR2/DLC1/VoidSurvivor/VoidBlinkMuzzleflash.prefab";
            public const string VoidBlinkUp_asset = "RoR2/DLC1/VoidSurvivor/VoidBlinkUp.asset";
            public const string VoidBlinkVfx_prefab = "RoR2/DLC1/VoidSurvivor/VoidBlinkVfx.prefab";
            public const string VoidSurvivorChargeMegaBlaster_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorChargeMegaBlaster.prefab";
            public const string VoidSurvivorMegaBlasterBigGhost_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterBigGhost.prefab";
            public const string VoidSurvivorMegaBlasterBigProjectile_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterBigProjectile.prefab";
            public const string VoidSurvivorMegaBlasterExplosionSmall_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterExplosionSmall.prefab";
            public const string VoidSurvivorMegaBlasterExplosion_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterExplosion.prefab";
            public const string VoidSurvivorMegaBlasterSmallGhost_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterSmallGhost.prefab";
            public const string VoidSurvivorMegaBlasterSmallProjectile_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorMegaBlasterSmallProjectile.prefab";
            public const string VoidSurvivorPod_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorPod.prefab";
            public const string VoidSurvivorReadyMegaBlaster_prefab = "RoR2/DLC1/VoidSurvivor/VoidSurvivorReadyMegaBlaster.prefab";
        }
    }
}
