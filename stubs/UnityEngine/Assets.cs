// Stand-in for the Unity engine (not the engine itself): asset bundles, JsonUtility and the web request
// that fetches a bundle. A bundle file here is a JSON object, asset name -> asset; the asset's type comes
// from the type asked for (see DESIGN.md, "Bundles").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly JsonElement assets;
        private readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        private AssetBundle(string json)
        {
            assets = JsonDocument.Parse(json).RootElement;
        }

        /// <summary>Null when the file is missing.</summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle(File.ReadAllText(path)) : null;

        /// <summary>
        /// Data that is not valid JSON throws here, as does LoadFromFile for a file that exists,
        /// where Unity gives null.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle(System.Text.Encoding.UTF8.GetString(binary));

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The asset named, built once as the type asked for, or null.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (!loaded.TryGetValue((name, type), out Object asset) && assets.TryGetProperty(name, out JsonElement element))
            {
                Engine.buildingAsset = true;
                try
                {
                    asset = Build(element, type);
                }
                finally
                {
                    Engine.buildingAsset = false;
                }
                asset.name = name;
                loaded[(name, type)] = asset;
            }
            return asset;
        }

        /// <summary>
        /// The asset is loaded at once, before the request is returned, not in the background as in
        /// Unity.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => new AssetBundleRequest { asset = LoadAsset(name, type) };

        /// <summary>
        /// The argument is ignored and only the cache is cleared: loaded objects are not destroyed,
        /// and the bundle can still load assets afterwards, unlike Unity.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Clear();
        }

        private static Object Build(JsonElement element, Type type)
        {
            if (type == typeof(TextAsset))
            {
                return new TextAsset { text = element.GetString() };
            }
            if (type == typeof(Material))
            {
                Material material = new Material(Shader.Find(element.GetProperty("shader").GetString()));
                ForEach(element, "floats", (name, value) => material.SetFloat(name, value.GetSingle()));
                ForEach(element, "colors", (name, value) => material.SetColor(name, new Color(value[0].GetSingle(), value[1].GetSingle(), value[2].GetSingle(), value[3].GetSingle())));
                ForEach(element, "textures", (name, value) => material.SetTexture(name, new Texture { name = value.GetString() }));
                return material;
            }
            if (type == typeof(RuntimeAnimatorController))
            {
                RuntimeAnimatorController controller = new RuntimeAnimatorController { length = element.GetProperty("length").GetSingle() };
                ForEach(element, "parameters", (name, value) => controller.parameterTypes[name] = Enum.Parse<AnimatorControllerParameterType>(value.GetString()));
                return controller;
            }
            if (type == typeof(GameObject))
            {
                return BuildNode("", element);
            }
            // Any other type gives a blank new instance of that type for any name in the file,
            // where Unity would give null for an asset of another type.
            return (Object)Activator.CreateInstance(type);
        }

        private static GameObject BuildNode(string name, JsonElement node)
        {
            GameObject gameObject = new GameObject(name);
            if (node.TryGetProperty("position", out JsonElement position))
            {
                gameObject.transform.localPosition = new Vector3(position[0].GetSingle(), position[1].GetSingle(), position[2].GetSingle());
            }
            if (node.TryGetProperty("bones", out _))
            {
                Dictionary<HumanBodyBones, string> bones = new Dictionary<HumanBodyBones, string>();
                ForEach(node, "bones", (bone, path) => bones[Enum.Parse<HumanBodyBones>(bone)] = path.GetString());
                gameObject.AddComponent<Animator>().avatar = new Avatar(bones);
            }
            if (node.TryGetProperty("materials", out JsonElement materials))
            {
                List<Material> list = new List<Material>();
                foreach (JsonElement material in materials.EnumerateArray())
                {
                    list.Add((Material)Build(material, typeof(Material)));
                }
                gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterials = list.ToArray();
            }
            ForEach(node, "children", (child, value) => BuildNode(child, value).transform.SetParent(gameObject.transform, false));
            return gameObject;
        }

        private static void ForEach(JsonElement element, string name, Action<string, JsonElement> action)
        {
            if (element.TryGetProperty(name, out JsonElement members))
            {
                foreach (JsonProperty member in members.EnumerateObject())
                {
                    action(member.Name, member.Value);
                }
            }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset;
    }

    public static class JsonUtility
    {
        /// <summary>Sets the public fields named in the JSON (float, int, bool, string, Vector3 as
        /// {"x","y","z"}, List of strings); the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            foreach (JsonProperty property in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                FieldInfo field = objectToOverwrite.GetType().GetField(property.Name);
                JsonElement value = property.Value;
                if (field == null)
                {
                    continue;
                }
                if (field.FieldType == typeof(Vector3))
                {
                    field.SetValue(objectToOverwrite, new Vector3(value.GetProperty("x").GetSingle(), value.GetProperty("y").GetSingle(), value.GetProperty("z").GetSingle()));
                }
                else if (field.FieldType == typeof(List<string>))
                {
                    List<string> list = new List<string>();
                    foreach (JsonElement item in value.EnumerateArray())
                    {
                        list.Add(item.GetString());
                    }
                    field.SetValue(objectToOverwrite, list);
                }
                else
                {
                    field.SetValue(objectToOverwrite, value.Deserialize(field.FieldType));
                }
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient client = new HttpClient();
        internal readonly string url;
        internal Task<byte[]> download;

        public Result result = Result.InProgress;

        internal UnityWebRequest(string url)
        {
            this.url = url;
        }

        /// <summary>Fetches the URL, http(s) or file, in the background.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            download = Task.Run(() =>
            {
                Uri uri = new Uri(url);
                return uri.IsFile ? File.ReadAllBytesAsync(uri.LocalPath) : client.GetByteArrayAsync(uri);
            });
            return new UnityWebRequestAsyncOperation { request = this };
        }

        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest request;

        public override bool isDone
        {
            get
            {
                // The result is only updated when isDone is read after the download finishes, and
                // DataProcessingError is never set.
                if (request.download.IsCompleted && request.result == UnityWebRequest.Result.InProgress)
                {
                    request.result = request.download.IsCompletedSuccessfully ? UnityWebRequest.Result.Success
                        : request.download.Exception?.InnerException is HttpRequestException { StatusCode: not null } ? UnityWebRequest.Result.ProtocolError
                        : UnityWebRequest.Result.ConnectionError;
                }
                return request.download.IsCompleted;
            }
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAssetBundle
    {
        /// <summary>
        /// If the download failed, reading Result throws here, and unparsable data throws from the
        /// parser, where Unity gives null.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www) => AssetBundle.LoadFromMemory(www.download.Result);
    }
}
