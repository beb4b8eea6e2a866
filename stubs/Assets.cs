// Stand-in for the Unity engine: asynchronous operations, asset bundles (here a folder of files:
// a text file is a TextAsset, a PNG image a Sprite, each named by its file name without extension),
// text assets, sprites and textures, whose images are decoded with StbImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StbImageSharp;

namespace UnityEngine
{
    /// <summary>
    /// Done once its task has finished and what it hands on has been handed on, on the caller's
    /// thread, as the engine does on its main thread.
    /// </summary>
    public class AsyncOperation
    {
        readonly Task task;
        readonly Action onDone;
        bool done;

        internal AsyncOperation(Task task, Action onDone)
        {
            this.task = task;
            this.onDone = onDone;
        }

        public bool isDone
        {
            get
            {
                if (!done && task.IsCompleted)
                {
                    done = true;
                    onDone();
                }
                return done;
            }
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        readonly Task<AssetBundle> load;

        internal AssetBundleCreateRequest(Task<AssetBundle> load) : base(load, () => { })
        {
            this.load = load;
        }

        public AssetBundle assetBundle
        {
            get { return load.Result; }
        }
    }

    public class AssetBundle : Object
    {
        readonly SortedDictionary<string, Object> assets = new SortedDictionary<string, Object>(StringComparer.Ordinal);

        AssetBundle(string path)
        {
            foreach (string file in Directory.GetFiles(path))
            {
                string assetName = Path.GetFileNameWithoutExtension(file);
                byte[] bytes = File.ReadAllBytes(file);
                Object asset;
                if (Path.GetExtension(file).ToLowerInvariant() == ".png")
                {
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (!texture.LoadImage(bytes))
                        continue;
                    asset = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
                }
                else
                    asset = new TextAsset(bytes);
                asset.name = assetName;
                assets[assetName] = asset;
            }
        }

        /// <summary>
        /// A missing folder gives a request whose assetBundle is null.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(Task.Run(() => Directory.Exists(path) ? new AssetBundle(path) : null));
        }

        public Object LoadAsset(string name)
        {
            Object asset;
            return assets.TryGetValue(name, out asset) ? asset : null;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return assets.Values.OfType<T>().ToArray();
        }

        /// <summary>
        /// Unload(false) keeps the assets already loaded alive for whoever holds them; either way
        /// the bundle hands out no more.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            assets.Clear();
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { rect = rect };
        }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum FilterMode
    {
        Bilinear
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>
        /// Decodes a PNG or JPEG and takes its size; false, with the texture unchanged, when the
        /// data is no image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            return true;
        }
    }
}
