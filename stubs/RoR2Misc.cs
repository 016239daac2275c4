/*
 * Stand-in for the game's effects, sounds, camera, definitions and small components (RoR2, HG,
 * Wwise's AkSoundEngine). Nothing is drawn or heard: effects, sounds and shakes are recorded in the
 * host's log by name, with their scale.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using HG.BlendableTypes;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        internal HurtBox hurtBox;
        public void SetHurtBoxReference(HurtBox hurtBox) => this.hurtBox = hurtBox;
    }

    public static class EffectManager
    {
        /// <summary>
        /// The transmit argument is ignored here and no instance of the prefab is made, unlike the
        /// game, which spawns the effect and, when transmit is set, sends it to other clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            if (effectData.hurtBox) Host.Record("effect", Host.Clean(effectPrefab.name), ("scale", effectData.scale), ("at", effectData.origin), ("on", Host.Clean(effectData.hurtBox.healthComponent.name)));
            else Host.Record("effect", Host.Clean(effectPrefab.name), ("scale", effectData.scale), ("at", effectData.origin));
            var component = effectPrefab.GetComponent<EffectComponent>();
            if (component && !string.IsNullOrEmpty(component.soundName)) Util.PlaySound(component.soundName, effectPrefab);
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!effectPrefab || !obj) return;
            Host.Record("effect", Host.Clean(effectPrefab.name), ("muzzle", muzzleName), ("on", Host.Clean(obj.name)));
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, positionAtReferencedTransform, parentToReferencedTransform;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour { }
    public class DestroyOnParticleEnd : MonoBehaviour { }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration { get; set; } = 1f;
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public bool shakeOnStart, amplitudeTimeDecay;
        public Wave wave;
        public float duration, radius;

        /// <summary>
        /// scaleShakeRadiusWithLocalScale is ignored and the emitter never shakes a camera, unlike
        /// the game; here it only records the shake and removes itself after duration seconds.
        /// </summary>
        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            Host.Record("shake", "", ("amplitude", wave.amplitude), ("radius", radius), ("at", position));
            var shake = new GameObject("ShakeEmitter").AddComponent<ShakeEmitter>();
            shake.transform.position = position;
            shake.wave = wave;
            shake.duration = duration;
            shake.radius = radius;
            Destroy(shake.gameObject, duration);
            return shake;
        }
    }

    public static class Util
    {
        private static uint lastSoundId;

        /// <summary>
        /// Returns a running count starting at 1 in place of the sound engine's playing ID; no
        /// sound event is posted anywhere.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            Host.Record("sound", soundString, ("on", Host.Clean(gameObject ? gameObject.name : "-")));
            return ++lastSoundId;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);

        public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;

        /// <summary>Turns the aim by a random angle between the spreads, in a random direction around it.</summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            float angle = UnityEngine.Random.Range(minSpread, maxSpread), around = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float yaw = angle * Mathf.Cos(around) * spreadYawScale + bonusYaw, pitch = angle * Mathf.Sin(around) * spreadPitchScale + bonusPitch;
            var right = Vector3.Cross(Vector3.up, aimDirection);
            if (right.sqrMagnitude < 1e-6f) right = Vector3.right;
            return Quaternion.AngleAxis(yaw, Vector3.up) * (Quaternion.AngleAxis(-pitch, right) * aimDirection);
        }
    }

    public class AimAnimator : MonoBehaviour
    {
        private readonly List<DirectionOverrideRequest> requests = new List<DirectionOverrideRequest>();

        /// <summary>
        /// Requests are stored, but nothing in this stub reads their getters, so aim is never
        /// overridden, unlike the game's AimAnimator.
        /// </summary>
        public DirectionOverrideRequest RequestDirectionOverride(Func<Vector3> getter)
        {
            var request = new DirectionOverrideRequest(getter);
            requests.Add(request);
            return request;
        }

        public void RemoveRequest(DirectionOverrideRequest request) => requests.Remove(request);

        public class DirectionOverrideRequest
        {
            internal DirectionOverrideRequest(Func<Vector3> getter) { this.getter = getter; }
            internal readonly Func<Vector3> getter;
        }
    }

    public class CameraRigController : MonoBehaviour
    {
        /// <summary>No camera: the aim ray stays as it is.</summary>
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public struct CharacterCameraParamsData
    {
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat pivotVerticalOffset;

        public static CharacterCameraParamsData basic => new CharacterCameraParamsData
        {
            idealLocalCameraPos = new BlendableVector3 { value = new Vector3(0f, 0f, -10f), alpha = 1f },
            pivotVerticalOffset = new BlendableFloat { value = 1.6f, alpha = 1f },
        };
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName { get; set; }
        public GameObject bodyPrefab, displayPrefab;
        public string displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public class UnlockableDef : ScriptableObject { }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; }
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;
        }
    }

    /// <summary>A screen marker in the game; the mod only imports its statics.</summary>
    public class Indicator { }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 3f;
    }

    public class InteractionDriver : MonoBehaviour { }
    public class EquipmentSlot : MonoBehaviour { }
    public class DeathRewards : MonoBehaviour { }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeHitStunned = true;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }

    /// <summary>Rigidbodies with it fall more slowly: it pushes back a share of gravity.</summary>
    public class AntiGravityForce : MonoBehaviour
    {
        public Rigidbody rb;
        public float antiGravityCoefficient;

        private void FixedUpdate()
        {
            if (rb && !rb.isKinematic) rb.velocity -= Physics.gravity * (antiGravityCoefficient * Time.fixedDeltaTime);
        }
    }
}

namespace HG.BlendableTypes
{
    public struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;
    }

    public struct BlendableFloat
    {
        public float value;
        public float alpha;
    }
}

/// <summary>Stand-in for Wwise's sound engine: nothing is heard.</summary>
public static class AkSoundEngine
{
    /// <summary>
    /// This stub does nothing, unlike the engine call, which stops the sound playing under that ID.
    /// </summary>
    public static void StopPlayingID(uint in_playingID) { }
}

// The mod imports these namespaces without using a type from them; each needs one type to exist
// in a separate assembly.
namespace RoR2.Orbs { /// <summary>Placeholder: keeps the namespace the mod imports.</summary>
    public static class OrbStandIn { } }
namespace RoR2.Audio { /// <summary>Placeholder: keeps the namespace the mod imports.</summary>
    public static class AudioStandIn { } }
namespace RoR2.Networking { /// <summary>Placeholder: keeps the namespace the mod imports.</summary>
    public static class NetworkingStandIn { } }
