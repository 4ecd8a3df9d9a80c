// Stand-in for XNA Game Studio 3.1's ContentManager and ContentLoadException. There is no content
// pipeline: Load<T> reads a source file from <exe folder>/<RootDirectory>/<name>.<ext> ('\' becomes '/',
// exact case): Texture2D from .png (decoded by StbImageSharp), SpriteFont from a .spritefont description
// (Size and Spacing only), Model from a placeholder .x, Effect from a placeholder .fx. Loaded assets are
// cached per manager until Unload. Leaves out .xnb files, other asset types, ReadAsset, disposal of
// assets and the ServiceProvider property.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>Loads and caches assets from source files under the root directory.</summary>
    public class ContentManager
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        /// <summary>Loads the asset (or returns the one already loaded) of type Texture2D, SpriteFont, Model or Effect.</summary>
        public T Load<T>(string assetName)
        {
            string extension;
            if (typeof(T) == typeof(Texture2D))
            {
                extension = ".png";
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                extension = ".spritefont";
            }
            else if (typeof(T) == typeof(Model))
            {
                extension = ".x";
            }
            else if (typeof(T) == typeof(Effect))
            {
                extension = ".fx";
            }
            else
            {
                throw new ContentLoadException("Cannot load " + assetName + ": type " + typeof(T).Name + " is not supported.");
            }

            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory.Replace('\\', '/'),
                assetName.Replace('\\', '/') + extension);
            lock (loaded)
            {
                object asset;
                if (loaded.TryGetValue(path, out asset))
                {
                    return (T)asset;
                }
                if (!File.Exists(path))
                {
                    throw new ContentLoadException("File not found: " + path);
                }
                if (typeof(T) == typeof(Texture2D))
                {
                    asset = LoadTexture(path);
                }
                else if (typeof(T) == typeof(SpriteFont))
                {
                    asset = LoadFont(path);
                }
                else if (typeof(T) == typeof(Model))
                {
                    asset = new Model();
                }
                else
                {
                    asset = new Effect(null);
                }
                loaded.Add(path, asset);
                return (T)asset;
            }
        }

        /// <summary>Forgets every asset this manager loaded.</summary>
        public void Unload()
        {
            lock (loaded)
            {
                loaded.Clear();
            }
        }

        private static Texture2D LoadTexture(string path)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception e)
            {
                throw new ContentLoadException("Cannot decode " + path + ": " + e.Message, e);
            }
            Color[] pixels = new Color[image.Width * image.Height];
            byte[] data = image.Data;
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
            return new Texture2D(image.Width, image.Height, pixels);
        }

        private static SpriteFont LoadFont(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return new SpriteFont(ReadNumber(document, "Size"), ReadNumber(document, "Spacing"));
        }

        /// <summary>The first element of that name as a number; 0 when there is none.</summary>
        private static float ReadNumber(XmlDocument document, string name)
        {
            XmlNodeList nodes = document.GetElementsByTagName(name);
            if (nodes.Count == 0)
            {
                return 0f;
            }
            return float.Parse(nodes[0].InnerText.Trim(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Thrown when an asset cannot be found or read.</summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }

        public ContentLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
