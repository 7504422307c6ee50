// Stand-in for the Unity engine and Unity Netcode: the objects, the asset bundle and the network manager the plugin uses.
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum HideFlags
    {
        None,
        HideAndDontSave
    }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
    }

    public class GameObject : Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject = new GameObject();
    }

    /// <summary>
    /// A bundle is a JSON file whose top-level keys are asset names and whose values are the assets' fields.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
        private JsonElement _Assets;

        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle { _Assets = JsonDocument.Parse(File.ReadAllText(path)).RootElement } : null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return _Assets.TryGetProperty(name, out JsonElement asset) ? asset.Deserialize<T>(Options) : null;
        }
    }
}

namespace Unity.Netcode
{
    public class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager Singleton;
        public bool ShutdownInProgress;
    }
}
