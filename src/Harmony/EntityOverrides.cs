/*
 * Harmony patches on inventory, animation, harvesting and camera code that keep a VRoid avatar's
 * two animators, animatorVRoid and animatorReference, in step with the game, and that place the
 * third-person camera around the avatar's head. State is shared through cvars on the entity
 * (vrm_gesture, vrm_fpv, .cameraDistance, .rangeFix) and through fields of the VRoidAvatarManager
 * component. CameraFixes writes .cameraDistance on each third-person camera update, and
 * HitOriginHack reads it to decide whether to cast the look ray itself. updateHoldingItem clears
 * switchedFirstPerson so that CameraFixes repeats its shadow pass on its next run.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using InControl;

namespace Harmony
{
    [HarmonyPatch(typeof(Inventory))]
    [HarmonyPatch("Execute")]
    public class BlockExecute
    {
        /// <summary>
        /// While the vrm_gesture cvar is anything other than 0, Inventory.Execute is skipped, so
        /// held items cannot act during a gesture.
        /// </summary>
        public static bool Prefix(EntityAlive ___entity)
        {
            return ___entity.GetCVar("vrm_gesture") == 0f;
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("Update")]
    public class CancelEmote
    {
        /// <summary>
        /// Always returns true, so the player's own Update still runs after this check.
        /// </summary>
        public static bool Prefix(EntityPlayerLocal __instance)
        {
            if (__instance.HasVRoid() && __instance.GetCVar("vrm_gesture") == 1f)
            {
                // A running gesture (cvar value 1) ends when the left mouse button is released or
                // while Tab is held.
                if (Input.GetMouseButtonUp(0) || Input.GetKey(KeyCode.Tab))
                {
                    __instance.SetCVar("vrm_gesture", 0f);

                    VRoidAvatarManager vRoid = VRoidPlugin.LocalVRoidManager;

                    __instance.PlayerUI.windowManager.Close("timer");

                    // Any exception from stopping the coroutine is discarded. The cvar reset and
                    // window close above have already happened, and Update still continues.
                    try
                    {
                        __instance.StopCoroutine(vRoid.EmoteCoroutine);
                    }
                    catch { }
                }
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(AvatarLocalPlayerController))]
    [HarmonyPatch("LateUpdate")]
    public class LocalComponentsAndCameraSwitch
    {
        public static void Postfix(BodyAnimator ___fpsArms, BodyAnimator ___characterBody, EntityAlive ___entity)
        {
            EntityPlayerLocal entityLocalPlayer = ___entity as EntityPlayerLocal;

            VRoidAvatarManager vRoid = VRoidPlugin.LocalVRoidManager;

            if (vRoid != null)
            {
                // The manager's body animator references are refreshed every frame from the
                // controller's private fields.
                vRoid.fpsArms = ___fpsArms;

                vRoid.characterBody = ___characterBody;
            }

            if (entityLocalPlayer.HasVRoid())
            {
                PlayerActionsLocal playerInput = entityLocalPlayer.playerInput;

                // vrm_fpv flips between 0 and 1, based on VRoidFPV(), only when the camera-change
                // action is released while neither primary nor secondary is held.
                if (playerInput.CameraChange.WasReleased && !playerInput.Primary.IsPressed && !playerInput.Secondary.IsPressed)
                {
                    entityLocalPlayer.SetCVar("vrm_fpv", entityLocalPlayer.VRoidFPV() ? 0 : 1);
                }
            }
        }
    }

    [HarmonyPatch(typeof(Inventory))]
    [HarmonyPatch("setHeldItemByIndex")]
    public class SkipHolsterAnimation
    {
        /// <summary>
        /// After any change of held item, layer 2 of both animators jumps straight to
        /// UpperBodyLocomotion instead of blending into it.
        /// </summary>
        public static void Postfix(EntityAlive ___entity)
        {
            if (___entity.HasVRoid())
            {
                VRoidAvatarManager vRoid = ___entity.GetComponent<VRoidAvatarManager>();

                if (vRoid != null && vRoid.animatorVRoid != null && vRoid.animatorReference != null)
                {
                    vRoid.animatorVRoid.Play("UpperBodyLocomotion", 2);
                    vRoid.animatorReference.Play("UpperBodyLocomotion", 2);
                }
            }
        }
    }

    [HarmonyPatch(typeof(AvatarMultiBodyController))]
    [HarmonyPatch("StartAnimationReloading")]
    public class ReloadGun
    {
        public static void Postfix(EntityAlive ___entity)
        {
            // Applies only to VRoid entities holding an item with hold type 27.
            if (___entity.HasVRoid() && ___entity.inventory.holdingItem.HoldType.Value == 27)
            {
                VRoidAvatarManager vRoid = ___entity.GetComponent<VRoidAvatarManager>();

                if (vRoid != null && vRoid.animatorVRoid != null && vRoid.animatorReference != null)
                {
                    // Plays layer 2 of both animators with state hash 0 at normalized time 0.85.
                    // The same call is made on each rig so they stay aligned.
                    vRoid.animatorVRoid.Play(0, 2, 0.85f);
                    vRoid.animatorReference.Play(0, 2, 0.85f);
                }
            }
        }
    }

    [HarmonyPatch(typeof(ItemActionDynamicMelee))]
    [HarmonyPatch("checkHarvesting")]
    public class CheckHarvesting
    {
        public static bool Prefix(ref bool __result, ItemActionData _actionData)
        {
            EntityPlayer entityPlayer = _actionData.invData.holdingEntity as EntityPlayer;

            // Applies to VRoid players that are remote, or local but not in true first person.
            if (entityPlayer.HasVRoid() && (!(entityPlayer is EntityPlayerLocal) || !entityPlayer.TrueFPV()))
            {
                // For hold type 36, setting __result and returning false makes checkHarvesting
                // report false without running. All other cases run the original.
                if (_actionData.invData.item.HoldType.Value == 36)
                {
                    __result = false;
                    return false;
                }
            }

            return true;
        }
    }

    [HarmonyPatch(typeof(ItemActionRanged))]
    [HarmonyPatch("CancelReload")]
    public class CancelReloadFix
    {
        public static void Postfix(ItemActionData _data)
        {
            if (_data.invData.holdingEntity.HasVRoid())
            {
                ItemActionRanged.ItemActionDataRanged itemActionDataRanged = (ItemActionRanged.ItemActionDataRanged)_data;

                // Only a reload that is both running and flagged as cancelled sends layer 2 of
                // both animators back to UpperBodyLocomotion.
                if (itemActionDataRanged.isReloading && itemActionDataRanged.isReloadCancelled)
                {
                    VRoidAvatarManager vRoid = _data.invData.holdingEntity.GetComponent<VRoidAvatarManager>();

                    if (vRoid != null && vRoid.animatorVRoid != null && vRoid.animatorReference != null)
                    {
                        vRoid.animatorVRoid.Play("UpperBodyLocomotion", 2);
                        vRoid.animatorReference.Play("UpperBodyLocomotion", 2);
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(EntityPlayerLocal))]
    [HarmonyPatch("GetLookRay")]
    public class HitOriginHack
    {
        public static bool Prefix(ref Ray __result, EntityPlayerLocal __instance)
        {
            // Takes over the look ray only in VRoid third person with the camera close in, meaning
            // .cameraDistance (written by CameraFixes) is below 0.2.
            if (__instance.HasVRoid() && !__instance.TrueFPV() && !__instance.bFirstPersonView && __instance.GetCVar(".cameraDistance") < 0.2f)
            {
                // The ray passes through the centre of the player camera's viewport.
                Ray lookRay = __instance.playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

                // The origin is offset by Origin.position. The direction gets a 0.0001 nudge along
                // the camera's up vector.
                lookRay.origin += Origin.position;
                lookRay.direction += __instance.playerCamera.transform.up * 0.0001f;

                __result = lookRay;
                return false;
            }
            else
                return true;
        }
    }

    [HarmonyPatch(typeof(ItemActionDynamicMelee))]
    [HarmonyPatch("ExecuteAction")]
    public class HarvestRaycastFix
    {

    }

    [HarmonyPatch(typeof(Inventory))]
    [HarmonyPatch("updateHoldingItem")]
    public class updateHoldingItem
    {
        public static void Postfix(EntityAlive ___entity)
        {
            // Applies to a local player in VRoid first-person mode without true first person.
            // Clearing switchedFirstPerson makes CameraFixes run its shadow-off loop again on its
            // next pass, over whatever renderers the avatar has at that point.
            if (___entity is EntityPlayerLocal && ___entity.VRoidFPV() && !___entity.TrueFPV())
            {
                VRoidAvatarManager vRoid = ___entity.GetComponent<VRoidAvatarManager>();

                if (vRoid != null)
                {
                    vRoid.switchedFirstPerson = false;
                }
            }
        }
    }

    [HarmonyPatch(typeof(vp_FPCamera))]
    [HarmonyPatch("Update3rdPerson")]
    public class CameraFixes
    {
        /// <summary>
        /// Runs after the game's third-person camera update on every frame and rewrites the camera
        /// position for the primary player. The manager fields aimLerp, closeLerp and crouchLerp
        /// carry blend progress from one frame to the next.
        /// </summary>
        public static void Postfix(vp_FPCamera __instance)
        {
            EntityPlayerLocal playerLocal = GameManager.Instance.World.GetPrimaryPlayer();

            if (__instance != null && playerLocal.HasVRoid() && !playerLocal.bFirstPersonView && !playerLocal.TrueFPV())
            {
                Transform cameraTransform = __instance.transform;

                VRoidAvatarManager vRoid = VRoidPlugin.LocalVRoidManager;

                if (cameraTransform != null && vRoid != null)
                {
                    Transform headTransform = vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Head);

                    Transform neckTransform = vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Neck);

                    if (headTransform != null && neckTransform != null)
                    {
                        Vector3 goalPosition = cameraTransform.localPosition;

                        float cameraDistance = Vector3.Distance(cameraTransform.position, playerLocal.transform.position + Vector3.up * vRoid.headHeight);

                        // The camera is lowered by the gap between 1.52 and headHeight. For
                        // example, headHeight 1.4 lowers it by 0.12.
                        goalPosition.y -= 1.52f - vRoid.headHeight;

                        // A camera closer than 0.3 to the head point rises by 1.1 times the
                        // shortfall; a distance of 0.1 adds 0.22. While crouching, 1.5 times any
                        // shortfall under 0.4 is added on top.
                        if (cameraDistance < 0.3f)
                        {
                            goalPosition.y += (0.3f - cameraDistance) * 1.1f;
                        }

                        if (cameraDistance < 0.4f && playerLocal.Crouching)
                        {
                            goalPosition.y += (0.4f - cameraDistance) * 1.5f;
                        }

                        // The forward offset used while aiming is 0.55 by default. When the camera
                        // sits less than 0.75 behind, the offset is -z - 0.2 instead, so z = -0.5
                        // gives 0.3.
                        float offset = 0.55f;

                        if (cameraTransform.localPosition.z > -0.75f)
                        {
                            offset = -cameraTransform.localPosition.z - 0.2f;
                        }

                        // aimLerp moves at 4 per second toward 1 while aiming a gun and toward 0
                        // otherwise, so the full aim offset blends in over 0.25 s.
                        vRoid.aimLerp = Mathf.Clamp01(vRoid.aimLerp + Time.deltaTime * (playerLocal.AimingGun ? 4f : -4f));

                        float currentOffset = Mathf.Lerp(0f, offset, vRoid.aimLerp);

                        // In god mode or in an elevator, neither the goal position nor the aim
                        // offset is applied.
                        if (!playerLocal.IsGodMode.Value && !playerLocal.IsInElevator())
                        {
                            cameraTransform.localPosition = goalPosition;

                            cameraTransform.position += __instance.transform.forward * currentOffset;
                        }

                        // closeLerp rises at 3 per second in an elevator and falls otherwise.
                        // While it is above 0 and VRoid first-person mode is off, it pulls the
                        // camera toward the fixed local point (0.25, headHeight, 0.1).
                        vRoid.closeLerp = Mathf.Clamp01(vRoid.closeLerp + Time.deltaTime * (playerLocal.IsInElevator() ? 3f : -3f));

                        if (vRoid.closeLerp > 0f && !playerLocal.VRoidFPV())
                        {
                            Vector3 currentPosition = new Vector3(0.25f, vRoid.headHeight, 0.1f);

                            cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, currentPosition, vRoid.closeLerp);
                        }

                        if (playerLocal.VRoidFPV() && !playerLocal.AttachedToEntity)
                        {
                            float currentRotation = cameraTransform.localEulerAngles.x;

                            // Local pitch, in the range [0, 360), is folded so that up and down by
                            // the same angle give the same factor. For example, 30° and 330° both
                            // give 30/90 ≈ 0.33.
                            currentRotation = (currentRotation > 180f ? 360f - currentRotation : currentRotation) / 90f;

                            // The forward part is 0.3 times the factor plus the neck's forward
                            // offset from the root. The upward part is the factor times the neck's
                            // height in camera space.
                            float correctionForward = currentRotation * 0.3f + playerLocal.RootTransform.InverseTransformPoint(neckTransform.position).z;

                            float correctionUpward = currentRotation * cameraTransform.InverseTransformPoint(neckTransform.position).y;

                            Vector3 pullPosition = playerLocal.RootTransform.forward * correctionForward - playerLocal.RootTransform.up * correctionUpward;

                            vRoid.crouchLerp = Mathf.Clamp01(vRoid.crouchLerp + Time.deltaTime * (playerLocal.Crouching ? 3 : -3));

                            // In VRoid first-person mode the camera is pinned at headHeight above
                            // the root. It is lowered by up to 0.25 as crouchLerp moves toward 1
                            // at 3 per second while crouching.
                            cameraTransform.position = playerLocal.RootTransform.position + playerLocal.RootTransform.up * (vRoid.headHeight - 0.25f * vRoid.crouchLerp);

                            // The hip and spine shift applies only for local pitch above 300° or
                            // below 91°.
                            if (cameraTransform.localEulerAngles.x > 300f || cameraTransform.localEulerAngles.x < 91f)
                            {
                                vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Hips).position -= pullPosition;
                                vRoid.animatorReference.GetBoneTransform(HumanBodyBones.Hips).position -= pullPosition;

                                vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Spine).position += playerLocal.RootTransform.right * 0.05f;
                                vRoid.animatorReference.GetBoneTransform(HumanBodyBones.Spine).position += playerLocal.RootTransform.right * 0.05f;
                            }

                            // The head is scaled down to nearly zero rather than disabled.
                            headTransform.localScale = Vector3.one * 0.0001f;

                            // Shadow casting is turned off on both rigs once per switch, and
                            // switchedFirstPerson records that this has been done.
                            if (!vRoid.switchedFirstPerson)
                            {
                                foreach (Renderer renderer in vRoid.VRoidTransform.GetComponentsInChildren<Renderer>())
                                {
                                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                                }

                                foreach (Renderer renderer in vRoid.animatorReference.GetComponentsInChildren<Renderer>())
                                {
                                    renderer.shadowCastingMode = ShadowCastingMode.Off;
                                }

                                vRoid.switchedFirstPerson = true;
                            }
                        }
                        else
                        {
                            // Leaving first-person mode restores the head scale and turns shadows
                            // back on for the VRoid rig. The flag is cleared after two
                            // SwitchFirstPersonView(false) calls.
                            headTransform.localScale = Vector3.one;

                            if (vRoid.switchedFirstPerson || playerLocal.AttachedToEntity)
                            {
                                foreach (Renderer renderer in vRoid.VRoidTransform.GetComponentsInChildren<Renderer>())
                                {
                                    renderer.shadowCastingMode = ShadowCastingMode.On;
                                }
                            }

                            if (vRoid.switchedFirstPerson)
                            {
                                playerLocal.SwitchFirstPersonView(false);
                                playerLocal.SwitchFirstPersonView(false);

                                vRoid.switchedFirstPerson = false;
                            }
                        }

                        // .cameraDistance is the camera's depth behind the root along the root's
                        // forward axis. It is reported as 0 in VRoid first-person mode.
                        cameraDistance = -playerLocal.RootTransform.InverseTransformPoint(cameraTransform.position).z;

                        playerLocal.SetCVar(".cameraDistance", playerLocal.VRoidFPV() ? 0f : cameraDistance);

                        float distance = Vector3.Distance(cameraTransform.position, headTransform.position);

                        // .rangeFix is the negative of how far the camera sits inside 1.24 of the
                        // head. For example, 0.5 away gives -0.74, and 1.24 or more gives 0.
                        playerLocal.SetCVar(".rangeFix", -Mathf.Clamp(1.24f - distance, 0f, 1.24f));
                    }
                }
            }
        }
    }
}
