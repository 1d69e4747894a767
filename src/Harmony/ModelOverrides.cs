/*
 * Harmony patches that move game effects, use animations, step sounds and melee timing onto VRoid
 * avatars. The attach-prefab patch swaps a prefab's parent path for the matching VRoid bone for
 * one Execute call only, and uses Harmony's __state to restore the configured path and rotation
 * afterwards. The animation patches play states directly on both animatorVRoid and
 * animatorReference so the two rigs stay in step. MeleeStateFix skips the melee state setup for an
 * animator on a transform named Reference. Melee raycasts are throttled per entity through cvars,
 * for every entity.
 */
using System;
using System.Collections.Generic;

using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;

namespace Harmony
{
    [HarmonyPatch(typeof(MinEventActionAttachPrefabToEntity))]
    [HarmonyPatch("Execute")]
    public class Execute
    {
        /// <summary>
        /// __state holds the configured parent path and rotation so the Postfix can put them back
        /// after the call.
        /// </summary>
        public static bool Prefix(out object[] __state, MinEventParams _params, ref string ___parent_transform_path, ref Vector3 ___local_rotation)
        {
            __state = new object[2] { ___parent_transform_path, ___local_rotation };

            if (_params.Self != null && _params.Self.HasVRoid())
            {
                VRoidAvatarManager vRoid = _params.Self.GetComponent<VRoidAvatarManager>();

                if (vRoid != null && vRoid.animatorReference != null)
                {
                    // Only the last path segment is matched, so "A/B/Head" gives "Head". With no
                    // slash, LastIndexOf returns -1 and the whole string is used.
                    string path = ___parent_transform_path.Substring(___parent_transform_path.LastIndexOf("/") + 1);

                    HumanBodyBones bone = HumanBodyBones.LastBone;

                    // BoneEquivalent can set the bone and change the local rotation through its
                    // ref arguments. When it returns false, the path is left as configured.
                    if (VRoidTools.BoneEquivalent(ref bone, ref ___local_rotation, path))
                    {
                        string bonePath = VRoidTools.GetGameObjectRelativePath(vRoid.animatorVRoid.GetBoneTransform(bone));

                        // An empty relative path for the mapped bone skips the attach completely.
                        // The Postfix still runs and restores the fields.
                        if (bonePath == "")
                        {
                            return false;
                        }

                        ___parent_transform_path = bonePath;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Harmony runs postfixes even when a prefix skipped the original, so the path and rotation
        /// always return to their saved values.
        /// </summary>
        public static void Postfix(object[] __state, ref string ___parent_transform_path, ref Vector3 ___local_rotation)
        {
            ___parent_transform_path = (string)__state[0];

            ___local_rotation = (Vector3)__state[1];
        }
    }

    [HarmonyPatch(typeof(EntityPlayer))]
    [HarmonyPatch("Detach")]
    public class ResetAnimatorAfterDetach
    {
        public static void Postfix(EntityPlayer __instance)
        {
            if (__instance.HasVRoid())
            {
                VRoidAvatarManager vRoid = __instance.GetComponent<VRoidAvatarManager>();

                if (vRoid != null)
                {
                    // Deactivating and then reactivating the animator's object resets it after the
                    // player detaches. The local camera is also refreshed unless the player is in
                    // true first person.
                    vRoid.animatorVRoid.gameObject.SetActive(false);
                    vRoid.animatorVRoid.gameObject.SetActive(true);

                    if (vRoid.playerLocal != null && !__instance.TrueFPV())
                    {
                        VRoidTools.RefreshCamera(vRoid.playerLocal);
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("updateStepSound")]
    public class StepSoundFix
    {
        public static bool Prefix(EntityPlayerLocal __instance, float _distX, float _distZ, ref float ___nextSwimDistance, ref float ___nextStepDistance)
        {
            if (__instance.HasVRoid())
            {
                // In first-person view the game's own step sounds run. Standing on air plays none.
                if (__instance.bFirstPersonView)
                {
                    return true;
                }

                if (__instance.blockValueStandingOn.isair)
                {
                    return false;
                }

                // Off the ground, or with the camera underwater, horizontal distance counts as
                // swimming and a sound plays every 1 unit. Otherwise a sound plays every 1.5 units
                // walked.
                if (!__instance.onGround || __instance.IsUnderwaterCamera)
                {
                    __instance.distanceSwam += Mathf.Sqrt(_distX * _distX + _distZ * _distZ);
                    if (__instance.distanceSwam > ___nextSwimDistance)
                    {
                        ___nextSwimDistance += 1f;
                        // If the next threshold has fallen behind the total or is more than one
                        // interval ahead, it is reset to one interval past the total. For example,
                        // swam 10.2 with next 4 becomes 5, then 11.2.
                        if (___nextSwimDistance < __instance.distanceSwam || ___nextSwimDistance > __instance.distanceSwam + 1f)
                        {
                            ___nextSwimDistance = __instance.distanceSwam + 1f;
                        }
                        __instance.PlayStepSound();
                    }
                }
                else
                {
                    __instance.distanceWalked += Mathf.Sqrt(_distX * _distX + _distZ * _distZ);
                    if (__instance.distanceWalked > ___nextStepDistance)
                    {
                        ___nextStepDistance += 1.5f;
                        if (___nextStepDistance < __instance.distanceWalked || ___nextStepDistance > __instance.distanceWalked + 1.5f)
                        {
                            ___nextStepDistance = __instance.distanceWalked + 1.5f;
                        }
                        __instance.PlayStepSound();
                    }
                }

                // Returning false means the game's step logic never runs for a VRoid player
                // outside first person.
                return false;
            }
            else
                return true;
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("SwitchFirstPersonViewFromInput")]
    public class ForceThirdPerson
    {
        public static bool Prefix(EntityPlayerLocal __instance)
        {
            // VRoid players cannot change view through this input path. The camera-change action
            // toggles vrm_fpv in LocalComponentsAndCameraSwitch instead.
            return !__instance.HasVRoid();
        }
    }

    [HarmonyPatch(typeof(AvatarMultiBodyController))]
    [HarmonyPatch("StartAnimationUse")]
    public class StartAnimationUse
    {
        /// <summary>
        /// Hold types that get a use animation below; each one has its own case in the switch.
        /// </summary>
        public static List<int> HoldTypes = new List<int>() { 16, 31, 3, 14 };

        public static void Postfix(AvatarMultiBodyController __instance)
        {
            if (__instance.Entity.HasVRoid() && __instance.Entity is EntityPlayer entityPlayer)
            {
                if (HoldTypes.Contains(entityPlayer.inventory.holdingItem.HoldType.Value))
                {
                    VRoidAvatarManager vRoid = entityPlayer.gameObject.GetComponent<VRoidAvatarManager>();

                    if (vRoid != null && vRoid.animatorVRoid != null && vRoid.animatorReference != null)
                    {
                        // The UseItem trigger is cleared on both rigs so it is not left set while
                        // the layer-1 state is played directly.
                        vRoid.animatorVRoid.ResetTrigger("UseItem");
                        vRoid.animatorReference.ResetTrigger("UseItem");

                        switch (entityPlayer.inventory.holdingItem.HoldType.Value)
                        {
                            case 3:
                                vRoid.animatorVRoid.Play("FemaleFoodUse", 1);
                                vRoid.animatorReference.Play("FemaleFoodUse", 1);
                                break;

                            case 14:
                                vRoid.animatorVRoid.Play("FemaleHandleLargeUse", 1);
                                vRoid.animatorReference.Play("FemaleHandleLargeUse", 1);
                                break;

                            case 16:
                                vRoid.animatorVRoid.Play("FemaleHandleSmallUse", 1);
                                vRoid.animatorReference.Play("FemaleHandleSmallUse", 1);
                                break;

                            case 31:
                                vRoid.animatorVRoid.Play("FemaleParcelUse", 1);
                                vRoid.animatorReference.Play("FemaleParcelUse", 1);
                                break;
                        }
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(ItemActionDynamicMelee))]
    [HarmonyPatch("Raycast")]
    public class MeleeDoubleHitFix
    {
        /// <summary>
        /// Hold types on the longer 0.5 s cooldown; every other hold type uses 0.1 s.
        /// </summary>
        public static List<int> HoldTypes = new List<int>() { 0, 4, 12, 33, 70, 29, 72, 74 };
        
        public static bool Prefix(ItemActionDynamic.ItemActionDynamicData _actionData)
        {
            EntityAlive entityAlive = _actionData.invData.holdingEntity;

            int holdType = _actionData.invData.item.HoldType.Value;

            if (HoldTypes.Contains(holdType))
            {
                // The last accepted hit time is kept in a cvar. For example, a hit at t = 10
                // blocks further raycasts for a listed hold type until the time passes 10.5.
                if (Time.time > entityAlive.GetCVar("lastTimeHitLong") + 0.5f)
                {
                    entityAlive.SetCVar("lastTimeHitLong", Time.time);
                    return true;
                }
                else
                    return false;
            }

            if (Time.time > entityAlive.GetCVar("lastTimeHitShort") + 0.1f)
            {
                entityAlive.SetCVar("lastTimeHitShort", Time.time);
                return true;
            }
            else
                return false;
        }
    }

    [HarmonyPatch(typeof(AnimatorMeleeAttackState))]
    [HarmonyPatch("OnStateEnter")]
    public class MeleeStateFix
    {
        public static bool Prefix(Animator animator)
        {
            // Returning false skips the original OnStateEnter for an animator on a transform named
            // Reference.
            return animator.transform.name != "Reference";
        }

        public static void Postfix(Animator animator, ref float ___originalMeleeAttackSpeed, ref float ___ImpactDuration)
        {
            // The Reference animator's state was skipped above, so its fields were not set anew.
            if (animator.transform.name == "Reference")
            {
                return;
            }

            // Attack speed rises by 15% and impact duration drops to 80%, so 1.0 becomes 1.15 and
            // 0.5 becomes 0.4.
            ___originalMeleeAttackSpeed = ___originalMeleeAttackSpeed * 1.15f;

            ___ImpactDuration = ___ImpactDuration * 0.8f;

            animator.SetFloat("MeleeAttackSpeed", ___originalMeleeAttackSpeed);

            AnimationEventBridge eventBridge = animator.GetComponent<AnimationEventBridge>();

            // The scaled speed is also written to the manager's animatorReference, found through
            // the entity on the animator's AnimationEventBridge.
            if (eventBridge != null && eventBridge.entity != null)
            {
                VRoidAvatarManager vRoid = eventBridge.entity.gameObject.GetComponent<VRoidAvatarManager>();

                if (vRoid != null && vRoid.animatorReference != null)
                {
                    vRoid.animatorReference.SetFloat("MeleeAttackSpeed", ___originalMeleeAttackSpeed);
                }
            }
        }
    }
}
