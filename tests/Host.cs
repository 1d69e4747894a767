using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host part shared by the tests: the mods loaded once, as the game loads them, from the
/// test's Mods folder; then a fresh scene with the local player, and avatar bundles installed.</summary>
public static class Host
{
    public static readonly string ModsFolder = Path.Combine(AppContext.BaseDirectory, "Mods");
    public static readonly string Avatars = Path.Combine(ModsFolder, "Alter_VRoidPlugin", "Avatars");
    public static readonly string Sample = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Sample.unity3d"));
    public static string LoadLog;

    /// <summary>Loads the mods when the tests are loaded, before any test touches the mod's types, as the
    /// game loads them before play.</summary>
    [ModuleInitializer]
    internal static void LoadMods()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        ModManager.LoadMods(ModsFolder);
        Console.SetOut(console);
        LoadLog = log.ToString();
    }

    /// <summary>Installs each bundle (file name -> JSON) into Avatars and spawns the local
    /// player on an empty scene.</summary>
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
            File.WriteAllText(Path.Combine(Avatars, file.Contains('.') ? file : file + ".unity3d"), json);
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

    /// <summary>Runs frames until the condition holds, for what runs in the background (a download).</summary>
    public static void FramesUntil(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Frames(1);
            System.Threading.Thread.Sleep(5);
        }
        Frames(2);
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

    public static XUiC_CharacterFrameWindow OpenCharacterWindow(EntityPlayerLocal player)
    {
        player.PlayerUI.windowManager.Open("character", true);
        return (XUiC_CharacterFrameWindow)player.PlayerUI.xui.windows["character"];
    }

    public static string Base64(string text)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
    }

    public static Animator BodyAnimator(EntityPlayer player)
    {
        return player.emodel.modelTransform.GetComponent<Animator>();
    }
}
