/*
 * Loads every Harmony patch in this assembly when the mod starts; one of them makes
 * EModelUMA.BuildUMA do nothing for entities that have a VRoid model.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using VRM;
using UMA.CharacterSystem;

namespace Harmony
{
    public class VRoidPlugin : IModApi
    {
        public static VRoidAvatarManager LocalVRoidManager;

        public void InitMod(Mod _modInstance)
        {
            Log.Out(" Loading Patch: " + GetType());

            var harmony = new HarmonyLib.Harmony(GetType().ToString());
            harmony.PatchAll(Assembly.GetExecutingAssembly());
        }
    }

    [HarmonyPatch(typeof(EModelUMA))]
    [HarmonyPatch("BuildUMA")]
    public class SkipUMARebuild
    {
        public static bool Prefix(Entity ___entity)
        {
            // Returning false makes Harmony skip the original BuildUMA.
            return !___entity.HasVRoid();
        }
    }
}
