/*
 * On Start, scans the Avatars folder beside the plugin assembly for .unity3d bundles and records
 * each one as a loadable asset path. When a bundle holds a url.txt, its text is also stored under
 * the bundle's file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public class VRoidAvatarList : MonoBehaviour
{
    public List<string> AvatarList = new List<string>();

    public Dictionary<string, string> AvatarURLList = new Dictionary<string, string>();
    public void Start()
    {
        string[] files = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Avatars/");

        foreach (string file in files)
        {
            if (Path.GetExtension(file) == ".unity3d")
            {
                // The part after '?' names the asset inside the bundle, so Avatars/Foo.unity3d is
                // stored with ?Foo at the end, and VRoidTools.GetModel compares that suffix
                // against the vrmf_ cvar.
                string path = "#@modfolder(Alter_VRoidPlugin):Avatars/" + Path.GetFileName(file) + "?" + Path.GetFileNameWithoutExtension(file);
                AvatarList.Add(path);
                TextAsset url = DataLoader.LoadAsset<TextAsset>("#@modfolder(Alter_VRoidPlugin):Avatars/" + Path.GetFileName(file) + "?url.txt");
                if (url != null)
                {
                    AvatarURLList.Add(Path.GetFileNameWithoutExtension(file), url.text);
                }
            }
        }
    }
}
