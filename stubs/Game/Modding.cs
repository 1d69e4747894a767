// Stand-in for the game (not the game itself): mod loading with each mod's Config XML, DataLoader and
// the small helpers the mod calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UnityEngine;

public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
    public string Name;
    public string Path;
}

/// <summary>Loads every folder of a Mods folder that holds a ModInfo.xml: its DLLs (InitMod on each
/// IModApi class), its XUi appends and its buff triggers.</summary>
public static class ModManager
{
    public static readonly List<Mod> Mods = new List<Mod>();
    internal static readonly List<(string window, XElement element)> XUiAppends = new List<(string, XElement)>();
    internal static readonly List<(string trigger, MinEventActionBase action)> Triggers = new List<(string, MinEventActionBase)>();

    public static void LoadMods(string _modsFolder)
    {
        foreach (string folder in Directory.GetDirectories(_modsFolder).Where(f => File.Exists(System.IO.Path.Combine(f, "ModInfo.xml"))))
        {
            Mod mod = new Mod { Path = folder, Name = XElement.Load(System.IO.Path.Combine(folder, "ModInfo.xml")).Element("Name").Attribute("value").Value };
            Mods.Add(mod);
            foreach (string dll in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly = Assembly.LoadFrom(dll);
                foreach (Type type in assembly.GetTypes().Where(t => typeof(IModApi).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    ((IModApi)Activator.CreateInstance(type)).InitMod(mod);
                }
            }
            string windows = System.IO.Path.Combine(folder, "Config", "XUi", "windows.xml");
            foreach (XElement append in File.Exists(windows) ? XElement.Load(windows).Elements("append") : new XElement[0])
            {
                string window = Regex.Match(append.Attribute("xpath").Value, "@name='([^']*)'").Groups[1].Value;
                XUiAppends.AddRange(append.Elements().Select(e => (window, e)));
            }
            string buffs = System.IO.Path.Combine(folder, "Config", "buffs.xml");
            foreach (XElement effect in File.Exists(buffs) ? XElement.Load(buffs).Descendants("triggered_effect") : new XElement[0])
            {
                Type action = FindType("MinEventAction" + effect.Attribute("action").Value.Split(',')[0].Trim());
                Triggers.Add((effect.Attribute("trigger").Value, (MinEventActionBase)Activator.CreateInstance(action)));
            }
        }
    }

    internal static Type FindType(string _name)
    {
        return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(_name)).FirstOrDefault(t => t != null);
    }
}

public static class Log
{
    public static void Out(string _s)
    {
        Console.WriteLine(_s);
    }
}

public static class DataLoader
{
    private static readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

    /// <summary>"#@modfolder(Name):path/file.unity3d?asset": the asset from that bundle of the loaded
    /// mod, or null when the bundle or the asset is missing.</summary>
    public static T LoadAsset<T>(string _uri) where T : UnityEngine.Object
    {
        Match match = Regex.Match(_uri, @"^#@modfolder\((.*?)\):(.*)\?(.*)$");
        Mod mod = ModManager.Mods.Find(m => m.Name == match.Groups[1].Value);
        if (!match.Success || mod == null)
        {
            return null;
        }
        string file = Path.GetFullPath(Path.Combine(mod.Path, match.Groups[2].Value));
        if (!bundles.TryGetValue(file, out AssetBundle bundle))
        {
            bundle = AssetBundle.LoadFromFile(file);
            if (bundle == null)
            {
                return null;
            }
            bundles[file] = bundle;
        }
        return bundle.LoadAsset<T>(match.Groups[3].Value);
    }
}

public static class Utils
{
    public static string FromBase64(string _base64)
    {
        return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_base64));
    }
}

public static class StringParsers
{
    public static float ParseFloat(string _input, int _startIndex = 0, int _endIndex = -1, NumberStyles _style = NumberStyles.Any)
    {
        return float.Parse(Slice(_input, _startIndex, _endIndex), _style, CultureInfo.InvariantCulture);
    }

    public static Vector3 ParseVector3(string _input, int _startIndex = 0, int _endIndex = -1)
    {
        float[] parts = Slice(_input, _startIndex, _endIndex).Split(',').Select(p => ParseFloat(p)).ToArray();
        return new Vector3(parts[0], parts[1], parts[2]);
    }

    private static string Slice(string _input, int _startIndex, int _endIndex)
    {
        return _input.Substring(_startIndex, (_endIndex < 0 ? _input.Length : _endIndex + 1) - _startIndex);
    }
}

/// <summary>Keys are their own text here: the stand-in has no language files.</summary>
public static class Localization
{
    public static string Get(string _key)
    {
        return _key;
    }
}

public enum EnumGameStats
{
    IsCreativeMenuEnabled,
}

public enum EnumGamePrefs
{
    DebugMenuEnabled,
}

public static class GameStats
{
    public static readonly HashSet<EnumGameStats> Enabled = new HashSet<EnumGameStats>();

    public static bool GetBool(EnumGameStats _eProperty)
    {
        return Enabled.Contains(_eProperty);
    }
}

public static class GamePrefs
{
    public static readonly HashSet<EnumGamePrefs> Enabled = new HashSet<EnumGamePrefs>();

    public static bool GetBool(EnumGamePrefs _eProperty)
    {
        return Enabled.Contains(_eProperty);
    }
}

/// <summary>The shift between the engine's coordinates and the world's.</summary>
public static class Origin
{
    public static Vector3 position;
}

namespace UMA.CharacterSystem
{
    /// <summary>The namespace the mod imports; the stand-in's UMA body is built by EModelUMA.</summary>
    public static class UMAStandIn
    {
    }
}
