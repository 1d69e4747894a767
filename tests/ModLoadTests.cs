using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

public class ModLoadTests
{
    [Fact]
    public void InitModLogsAndAppliesEveryPatch()
    {
        Host.Start();

        Assert.Contains(" Loading Patch: Harmony.VRoidPlugin", Host.LoadLog);
        Assembly mod = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "VRoidPlugin");
        int checkedPatches = 0;
        foreach (Type patch in mod.GetTypes().Where(t => t.GetCustomAttributes<HarmonyPatch>().Any()))
        {
            HarmonyPatch[] attributes = patch.GetCustomAttributes<HarmonyPatch>().ToArray();
            // The target type and method name may sit on separate attributes, so each is taken
            // from the first attribute that sets it.
            MethodBase target = AccessTools.DeclaredMethod(attributes.First(a => a.info.declaringType != null).info.declaringType, attributes.First(a => a.info.methodName != null).info.methodName);
            Patches info = HarmonyLib.Harmony.GetPatchInfo(target);
            foreach (string kind in new[] { "Prefix", "Postfix" })
            {
                MethodInfo method = patch.GetMethod(kind);
                if (method != null)
                {
                    // Every Prefix or Postfix that a patch class declares must be registered on
                    // its target.
                    Assert.Contains((kind == "Prefix" ? info.Prefixes : info.Postfixes), p => p.PatchMethod == method);
                    checkedPatches++;
                }
            }
        }
        // The floor on the count fails the test if patch classes stop being found at all.
        Assert.True(checkedPatches > 25);
    }
}
