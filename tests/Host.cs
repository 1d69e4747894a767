using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host part shared by the tests: the mods loaded once, as the game loads them, from the
/// test's Mods folder; then a fresh scene with the local player, and the sample avatar installed under
/// the names given.</summary>
public static class Host
{
    public static readonly string ModsFolder = Path.Combine(AppContext.BaseDirectory, "Mods");
    public static readonly string Avatars = Path.Combine(ModsFolder, "Alter_VRoidPlugin", "Avatars");
    public static readonly string Sample = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Sample.unity3d"));
    public static string LoadLog;

    /// <summary>Installs each bundle (file name -> JSON) into Avatars, loads the mods the first time, and
    /// spawns the local player on an empty scene.</summary>
    public static EntityPlayerLocal Start(params (string file, string json)[] bundles)
    {
        Engine.Clear();
        GameStats.Enabled.Clear();
        GamePrefs.Enabled.Clear();
        Input.heldButtons.Clear();
        Input.heldKeys.Clear();
        foreach (string file in Directory.GetFiles(Avatars))
        {
            File.Delete(file);
        }
        foreach ((string file, string json) in bundles)
        {
            File.WriteAllText(Path.Combine(Avatars, file + ".unity3d"), json);
        }
        if (LoadLog == null)
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            ModManager.LoadMods(ModsFolder);
            Console.SetOut(console);
            LoadLog = log.ToString();
        }
        EntityPlayerLocal player = GameManager.Instance.World.SpawnPlayer<EntityPlayerLocal>("Player");
        Frames(1);
        return player;
    }

    /// <summary>The sample avatar under another name.</summary>
    public static (string, string) Bundle(string name, string extra = "")
    {
        return (name, Sample.Replace("\"Sample", "\"" + name).TrimEnd().TrimEnd('}') + extra + "}");
    }

    public static void Frames(int count, float deltaTime = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(deltaTime);
        }
    }

    /// <summary>Puts the avatar on the player through its cvars, as the picker or the network sets them.</summary>
    public static void Wear(EntityPlayer player, string name)
    {
        player.SetCVar("vrm_index", 1);
        player.SetCVar("vrmf_" + name, 1);
        Frames(2);
    }

    public static Animator BodyAnimator(EntityPlayer player)
    {
        return player.emodel.modelTransform.GetComponent<Animator>();
    }
}
