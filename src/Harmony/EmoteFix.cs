/*
 * Harmony patches that adapt the character window, the radial menu, the flashlight pose and the
 * scene lighting for players with a VRoid avatar. Several of the patches check HasVRoid first and
 * leave the game's behaviour unchanged for other players. The character window patches work as a
 * pair: the MakePreview prefix stops the stock preview for VRoid players, and the OnOpen postfix
 * gives the window's private RenderTextureSystem to any XUiC_VRoidPreview child. The radial
 * patches also pair up: SetupMenuData adds a "Gestures" entry routed to
 * VRoidGestures.HandleMenuCommand, and the Update postfix fires that handler while the left button
 * is held over the entry.
 */
using GUI_2;
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;

namespace Harmony
{
    [HarmonyPatch(typeof(XUiC_CharacterFrameWindow))]
    [HarmonyPatch("MakePreview")]
    public class RemoveUMAFromPreview
    {
        /// <summary>
        /// Returning false makes Harmony skip MakePreview, so no stock preview model is built for a
        /// VRoid player. Other players fall through to the original method.
        /// </summary>
        public static bool Prefix(XUiC_CharacterFrameWindow __instance)
        {
            EntityPlayerLocal player = __instance.xui.playerUI.entityPlayer;

            if (player.HasVRoid())
                return false;
            else
                return true;
        }
    }

    [HarmonyPatch(typeof(XUiC_CharacterFrameWindow))]
    [HarmonyPatch("OnOpen")]
    public class SetVRoidPreviewTexture
    {
        /// <summary>
        /// Runs after OnOpen. If the window has a VRoid preview child, the child gets the window's
        /// private render-texture system.
        /// </summary>
        public static void Postfix(XUiC_CharacterFrameWindow __instance, RenderTextureSystem ___renderTextureSystem)
        {
            XUiC_VRoidPreview preview = __instance.GetChildByType<XUiC_VRoidPreview>();

            if (preview != null)
                preview.renderTextureSystem = ___renderTextureSystem;
        }
    }

    [HarmonyPatch(typeof(RenderTextureSystem))]
    [HarmonyPatch("SetTargetNoCopy")]
    public class PreviewRenderPositionHack
    {
        public static void Postfix(RenderTextureSystem __instance, Vector3 _targetRelPos, float _orthoSize)
        {
            // Only calls whose ortho size is exactly 1.000001f are changed; for those, the target
            // object is moved to the requested relative position after the original runs. Any
            // other size, including 1f, keeps the original result.
            if (_orthoSize == 1.000001f)
            {
                __instance.TargetGO.transform.localPosition = _targetRelPos;
            }
        }
    }

    [HarmonyPatch(typeof(AvatarLocalPlayerController))]
    [HarmonyPatch("LateUpdate")]
    public class FlashLightAngleFix
    {
        /// <summary>
        /// Runs after the avatar's LateUpdate, so the rotations added here go on top of this
        /// frame's animated pose. It acts only while the held item has the flashlight name checked
        /// below.
        /// </summary>
        public static void Postfix(EntityAlive ___entity)
        {
            if (___entity.HasVRoid())
            {
                EntityPlayerLocal entityPlayerLocal = ___entity as EntityPlayerLocal;

                VRoidAvatarManager vRoid = VRoidPlugin.LocalVRoidManager;

                if (vRoid != null && vRoid.animatorVRoid != null && vRoid.animatorReference != null)
                {
                    if (vRoid.animatorReference.GetBoneTransform(HumanBodyBones.Spine) != null)
                    {
                        if (___entity.inventory.holdingItem.GetItemName() == "meleeToolFlashlight02")
                        {
                            // Camera pitch is clamped to ±45° and divided by three. For example, a
                            // 30° pitch gives 10° per bone, so Spine, Chest and UpperChest
                            // together tilt 30°, or 20° on a rig without UpperChest.
                            float pitch = Mathf.Clamp(entityPlayerLocal.vp_FPCamera.Angle.x, -45f, 45f) / 3f;

                            vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Spine).rotation *= Quaternion.Euler(pitch, 0f, 0f);
                            vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.Chest).rotation *= Quaternion.Euler(pitch, 0f, 0f);
                            // UpperChest is an optional bone: a rig without it turns only the two others.
                            if (vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.UpperChest) != null)
                            {
                                vRoid.animatorVRoid.GetBoneTransform(HumanBodyBones.UpperChest).rotation *= Quaternion.Euler(pitch, 0f, 0f);
                            }

                            // The reference rig gets the same angle, but as a turn about the Y
                            // axis rather than the X axis used on the VRoid rig.
                            vRoid.animatorReference.GetBoneTransform(HumanBodyBones.Spine).rotation *= Quaternion.Euler(0f, pitch, 0f);
                            vRoid.animatorReference.GetBoneTransform(HumanBodyBones.Chest).rotation *= Quaternion.Euler(0f, pitch, 0f);
                            if (vRoid.animatorReference.GetBoneTransform(HumanBodyBones.UpperChest) != null)
                            {
                                vRoid.animatorReference.GetBoneTransform(HumanBodyBones.UpperChest).rotation *= Quaternion.Euler(0f, pitch, 0f);
                            }
                        }
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(XUiC_Radial))]
    [HarmonyPatch("SetupMenuData")]
    public class SetupMenuData
    {
        /// <summary>
        /// For VRoid players the whole menu is rebuilt here and the original is skipped.
        /// </summary>
        public static bool Prefix(XUiC_Radial __instance)
        {
            if (__instance.xui.playerUI.entityPlayer.HasVRoid())
            {
                __instance.ResetRadialEntries();

                __instance.CreateRadialEntry(0, "ui_game_symbol_hammer", "UIAtlas", "", Localization.Get("xuiWPcrafting"), false);
                __instance.CreateRadialEntry(1, "ui_game_symbol_character", "UIAtlas", "", Localization.Get("xuiWPcharacter"), false);
                __instance.CreateRadialEntry(2, "ui_game_symbol_map", "UIAtlas", "", Localization.Get("xuiWPmap"), false);
                __instance.CreateRadialEntry(3, "ui_game_symbol_skills", "UIAtlas", "", Localization.Get("xuiWPskills"), false);
                __instance.CreateRadialEntry(4, "ui_game_symbol_quest", "UIAtlas", "", Localization.Get("xuiWPquests"), false);
                __instance.CreateRadialEntry(5, "ui_game_symbol_pen", "UIAtlas", "", Localization.Get("xuiWPjournal"), false);
                __instance.CreateRadialEntry(6, "ui_game_symbol_players", "UIAtlas", "", Localization.Get("xuiWPplayers"), false);
                // Slot 7 carries the literal label "Gestures", which XUiC_RadialUpdate matches by
                // text.
                __instance.CreateRadialEntry(7, "gestures", "UIAtlas", "", "Gestures", false);

                // The creative entry appears only when the creative-menu stat or the debug-menu
                // preference is on.
                if (GameStats.GetBool(EnumGameStats.IsCreativeMenuEnabled) || GamePrefs.GetBool(EnumGamePrefs.DebugMenuEnabled))
                {
                    __instance.CreateRadialEntry(8, "ui_game_symbol_lightbulb", "UIAtlas", "", Localization.Get("xuiWPcreative"), false);
                }

                __instance.SetCommonData(UIUtils.ButtonIcon.RadialMenu, VRoidGestures.HandleMenuCommand, null, -1, false, null);

                return false;
            }
            else
                return true;
        }
    }

    [HarmonyPatch(typeof(XUiC_Radial))]
    [HarmonyPatch("Update")]
    public class XUiC_RadialUpdate
    {
        public static void Postfix(XUiC_Radial __instance, int ___selectedIndex, List<XUiC_RadialEntry> ___menuItem, XUiC_Radial.CommandHandlerDelegate ___commandHandler, XUiC_Radial.RadialContextAbs ___context)
        {
            // Index 0 is excluded. The handler runs on every frame the left mouse button is down
            // over a "Gestures" or "Dance" entry, not only once on release.
            if (__instance.IsOpen && ___selectedIndex > 0)
            {
                if (___menuItem[___selectedIndex].SelectionText == "Gestures" || ___menuItem[___selectedIndex].SelectionText == "Dance")
                {
                    if (Input.GetMouseButton(0))
                    {
                        ___commandHandler(__instance, ___selectedIndex, ___context);
                    }
                }
            }
        }
    }

    [HarmonyPatch(typeof(SkyManager))]
    [HarmonyPatch("UpdateSunMoonAngles")]
    public class UpdateSunMoonAngles
    {
        /// <summary>
        /// After each angle update, a sun or moon light dimmer than 0.5 is raised to 0.5. Brighter
        /// lights and null lights are left alone.
        /// </summary>
        public static void Postfix(Light ___moonLight, Light ___sunLight)
        {
            if (___moonLight != null && ___moonLight.intensity < 0.5f)
                ___moonLight.intensity = 0.5f;

            if (___sunLight != null && ___sunLight.intensity < 0.5f)
                ___sunLight.intensity = 0.5f;
        }
    }
}
