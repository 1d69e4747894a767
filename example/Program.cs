// The host's part, played on the stand-ins of the game and of Unity in stubs/: it installs avatar
// bundles into the mod's Avatars folder as a user would, loads the mods, spawns the local player, opens
// the character window, presses the entry of the avatar named on the command line (default: the first
// listed) and prints what the player then wears.
// Usage: dotnet run --project example -- [avatar name] [folder of avatar bundles]
using System;
using System.IO;
using System.Linq;
using UnityEngine;

string modsFolder = Path.Combine(AppContext.BaseDirectory, "Mods");
string bundles = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "Avatars");
if (!Directory.Exists(bundles))
{
    Console.WriteLine("The folder of avatar bundles does not exist: " + bundles);
    return 1;
}
foreach (string bundle in Directory.GetFiles(bundles, "*.unity3d"))
{
    File.Copy(bundle, Path.Combine(modsFolder, "Alter_VRoidPlugin", "Avatars", Path.GetFileName(bundle)), true);
}
ModManager.LoadMods(modsFolder);
EntityPlayerLocal player = GameManager.Instance.World.SpawnPlayer<EntityPlayerLocal>("Player");
Engine.Frame(0.02f);
player.PlayerUI.windowManager.Open("character", true);
Engine.Frame(0.02f);
ChooseAvatar(player, args.Length > 0 ? args[0] : null);
for (int i = 0; i < 10; i++)
{
    Engine.Frame(0.02f);
}
PrintAvatar(player);
return 0;

// Kept apart from the top-level code, so the mod's types are looked up only once the mod is loaded.
static void ChooseAvatar(EntityPlayerLocal player, string name)
{
    XUiC_VRoidEntry[] entries = player.PlayerUI.xui.GetChildByType<XUiC_VRoidPreview>().GetChildrenByType<XUiC_VRoidEntry>();
    XUiC_VRoidEntry entry = entries.FirstOrDefault(e => e.file != null && (name == null || e.file == name));
    Console.WriteLine("Avatars listed: " + string.Join(", ", entries.Where(e => e.file != null).Select(e => e.file)));
    if (entry == null)
    {
        Console.WriteLine("No avatar named '" + name + "' is listed.");
        return;
    }
    entry.GetChildById("btn").Press();
}

static void PrintAvatar(EntityPlayerLocal player)
{
    VRoidAvatarManager manager = player.GetComponent<VRoidAvatarManager>();
    if (manager.VRoidTransform == null)
    {
        Console.WriteLine("No avatar is worn.");
        return;
    }
    Console.WriteLine("Model: " + manager.VRoidTransform.name);
    Console.WriteLine("UMA body hidden: " + !manager.UMARenderer.enabled);
    Console.WriteLine("Head height: " + manager.headHeight.ToString("F2"));
    Console.WriteLine("Spring bones: " + manager.VRoidTransform.GetComponentsInChildren<VRM.VRMSpringBone>().Sum(s => s.RootBones.Count(b => b != null)) + " chain(s)");
}
