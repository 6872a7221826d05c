// Stand-in for UnityEngine.Resources and AssetBundle: prefab views and text files from Engine.ResourcesFolder, blank placeholders for missing art; bundles hold nothing.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) { return Engine.LoadResource(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Engine.LoadResource(path, typeof(T)) as T; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    // A bundle's content is art made in the editor: none is here, so a bundle lists no names and answers loads as Resources.Load does (views, placeholders).
    public class AssetBundle : Object
    {
        internal AssetBundle(string name) { this.name = name; }

        public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
        {
            return binary == null || binary.Length == 0 ? null : new AssetBundle("bundle");
        }
        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
        {
            return new AssetBundleCreateRequest { assetBundle = CreateFromMemoryImmediate(binary), isDone = true, progress = 1f };
        }

        public string[] GetAllAssetNames() { return new string[0]; }
        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type) { return Engine.LoadResource(name, type); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = LoadAsset(name, type), isDone = true, progress = 1f };
        }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
