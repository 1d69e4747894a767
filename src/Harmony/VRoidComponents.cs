using HarmonyLib;
using UnityEngine;

namespace Harmony
{
    [HarmonyPatch(typeof(EntityPlayer))]
    [HarmonyPatch("PostInit")]
    public class AddVRoidComponents
    {
        /// <summary>
        /// Every player gets a VRoidAvatarManager; the local player also gets the avatar list and is
        /// the one LocalVRoidManager points at.
        /// </summary>
        public static void Postfix(EntityPlayer __instance)
        {
            VRoidAvatarManager manager = __instance.gameObject.AddComponent<VRoidAvatarManager>();
            manager.player = __instance;
            manager.playerLocal = __instance as EntityPlayerLocal;

            if (manager.playerLocal != null)
            {
                VRoidPlugin.LocalVRoidManager = manager;
                __instance.gameObject.AddComponent<VRoidAvatarList>();
            }
        }
    }

    [HarmonyPatch(typeof(EntityPlayer))]
    [HarmonyPatch("OnUpdateLive")]
    public class KeepVRoidBody
    {
        /// <summary>
        /// Each frame the body follows the cvars: the avatar is refreshed while the player has one, and
        /// the UMA body comes back once when it no longer does.
        /// </summary>
        public static void Postfix(EntityPlayer __instance)
        {
            VRoidAvatarManager manager = __instance.GetComponent<VRoidAvatarManager>();

            if (manager == null)
            {
                return;
            }

            if (__instance.HasVRoid())
            {
                manager.Refresh(manager.characterBody != null ? manager.characterBody.Animator : __instance.RootTransform.GetComponentInChildren<Animator>());
            }
            else if (manager.VRoidTransform != null)
            {
                manager.ResetUMA();
                manager.animatorVRoid = null;
            }
        }
    }
}
