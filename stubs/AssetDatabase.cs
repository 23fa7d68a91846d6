// Stand-in for the Unity Editor's asset database and texture importer: one object per asset path
// (and per sprite name inside a texture), import settings in FILE.png.meta as YAML, .anim files as
// JSON, .asset files as YAML naming their class, reloaded in place when their files change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UIElements;
using YamlDotNet.Serialization;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        private class Entry
        {
            public string path;
            public UnityEngine.Object main;
            public TextureImporter importer;
            public string stamp;
        }

        private class AnimFile
        {
            public float frameRate;
            public bool loop;
            public List<AnimationEvent> events;
            public string bindingType;
            public string propertyName;
            public List<AnimKey> keys;
        }

        private class AnimKey
        {
            public float time;
            public string texture;
            public string sprite;
        }

        private static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
        private static readonly Dictionary<UnityEngine.Object, string> paths = new Dictionary<UnityEngine.Object, string>();
        internal static readonly HashSet<UnityEngine.Object> Dirty = new HashSet<UnityEngine.Object>();

        public static T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object
        {
            return LoadAssetAtPath(assetPath, typeof(T)) as T;
        }

        public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
        {
            return LoadAllAssetsAtPath(assetPath).FirstOrDefault(type.IsInstanceOfType);
        }

        public static UnityEngine.Object[] LoadAllAssetsAtPath(string assetPath)
        {
            Entry entry = Get(assetPath);
            if (entry?.main == null)
            {
                return new UnityEngine.Object[0];
            }
            return entry.importer == null ? new[] { entry.main } : entry.importer.sprites.Prepend<UnityEngine.Object>(entry.main).ToArray();
        }

        public static string GetAssetPath(UnityEngine.Object assetObject)
        {
            return assetObject != null && paths.TryGetValue(assetObject, out string path) ? path : "";
        }

        public static bool Contains(UnityEngine.Object obj)
        {
            return paths.ContainsKey(obj);
        }

        public static void Refresh()
        {
            string root = Path.GetFullPath(".");
            foreach (KeyValuePair<string, Entry> pair in entries.Where(e => e.Key.StartsWith(root)).ToList())
            {
                if (File.Exists(pair.Key) && pair.Value.stamp != Stamp(pair.Key))
                {
                    Load(pair.Value);
                }
            }
        }

        public static void CreateAsset(UnityEngine.Object asset, string path)
        {
            Entry entry = new Entry { path = Relative(path), main = asset };
            entries[Path.GetFullPath(path)] = entry;
            paths[asset] = entry.path;
            asset.name = Path.GetFileNameWithoutExtension(path);
            Save(entry);
        }

        public static void SaveAssets()
        {
            foreach (Entry entry in entries.Values.Where(e => Dirty.Contains(e.main)))
            {
                Save(entry);
            }
            Dirty.Clear();
        }

        internal static TextureImporter ImporterAt(string path)
        {
            return Get(path)?.importer;
        }

        internal static void Reload(string path)
        {
            Load(entries[Path.GetFullPath(path)]);
        }

        private static string Relative(string path)
        {
            return Path.GetRelativePath(Directory.GetCurrentDirectory(), path).Replace('\\', '/');
        }

        private static string Stamp(string path)
        {
            return string.Join(":", new[] { path, path + ".meta" }.Where(File.Exists).Select(f => File.GetLastWriteTimeUtc(f).Ticks + "/" + new FileInfo(f).Length));
        }

        private static Entry Get(string path)
        {
            string full = Path.GetFullPath(path);
            if (!entries.TryGetValue(full, out Entry entry))
            {
                if (!File.Exists(full) && !Directory.Exists(full))
                {
                    return null;
                }
                entry = entries[full] = new Entry { path = Relative(path) };
                Load(entry);
            }
            else if (File.Exists(full) && entry.stamp != Stamp(full))
            {
                Load(entry);
            }
            return File.Exists(full) || Directory.Exists(full) ? entry : null;
        }

        private static void Load(Entry entry)
        {
            string path = entry.path;
            string name = Path.GetFileNameWithoutExtension(path);
            switch (Directory.Exists(path) ? "/" : Path.GetExtension(path).ToLowerInvariant())
            {
                case "/":
                    entry.main ??= new DefaultAsset { name = Path.GetFileName(path) };
                    break;
                case ".png":
                    entry.importer ??= new TextureImporter { assetPath = path };
                    entry.main = entry.importer.texture;
                    entry.importer.ReadMeta();
                    entry.importer.Import();
                    entry.importer.sprites.ForEach(sprite => paths[sprite] = path);
                    break;
                case ".anim":
                    AnimationClip clip = (AnimationClip)(entry.main ??= new AnimationClip { name = name });
                    AnimFile file = JsonConvert.DeserializeObject<AnimFile>(File.ReadAllText(path));
                    clip.frameRate = file.frameRate;
                    clip.loop = file.loop;
                    clip.events = file.events;
                    clip.bindings = file.bindingType == null ? new EditorCurveBinding[0] : new[] { new EditorCurveBinding { type = typeof(SpriteRenderer).Assembly.GetType(file.bindingType), path = "", propertyName = file.propertyName } };
                    clip.keys = file.keys.Select(k => new ObjectReferenceKeyframe { time = k.time, value = LoadAllAssetsAtPath(k.texture).FirstOrDefault(a => a is Sprite && a.name == k.sprite) }).ToArray();
                    break;
                case ".asset":
                    entry.main ??= LoadScriptableObject(path);
                    break;
                case ".uxml":
                    entry.main ??= new VisualTreeAsset(XDocument.Load(path).Root) { name = name };
                    break;
                case ".wav":
                case ".ogg":
                case ".mp3":
                    entry.main ??= new AudioClip { name = name };
                    break;
            }
            if (entry.main != null)
            {
                paths[entry.main] = path;
            }
            entry.stamp = Stamp(path);
        }

        private static void Save(Entry entry)
        {
            if (entry.main is AnimationClip clip)
            {
                File.WriteAllText(entry.path, JsonConvert.SerializeObject(new AnimFile
                {
                    frameRate = clip.frameRate,
                    loop = clip.loop,
                    events = clip.events,
                    bindingType = clip.bindings.FirstOrDefault().type?.FullName,
                    propertyName = clip.bindings.FirstOrDefault().propertyName,
                    keys = clip.keys.Select(k => new AnimKey { time = k.time, texture = GetAssetPath(k.value), sprite = k.value?.name }).ToList(),
                }, Formatting.Indented));
                entry.stamp = Stamp(entry.path);
            }
        }

        private static ScriptableObject LoadScriptableObject(string path)
        {
            Dictionary<object, object> data = Yaml.Map(Yaml.Read(File.ReadAllText(path))["MonoBehaviour"]);
            string[] identifier = ((string)data["m_EditorClassIdentifier"]).Split("::");
            Type type = Type.GetType(identifier[1] + ", " + identifier[0], true);
            ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = (string)data["m_Name"];
            foreach (KeyValuePair<object, object> pair in data)
            {
                FieldInfo field = type.GetField((string)pair.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field?.FieldType == typeof(string))
                {
                    field.SetValue(asset, pair.Value);
                }
                else if (field?.FieldType == typeof(List<string>))
                {
                    field.SetValue(asset, ((List<object>)pair.Value).Cast<string>().ToList());
                }
            }
            return asset;
        }
    }

    internal static class Yaml
    {
        public static Dictionary<object, object> Read(string text) => Map(new DeserializerBuilder().Build().Deserialize<object>(text));

        public static Dictionary<object, object> Map(object node) => (Dictionary<object, object>)node;

        public static float Float(object node) => float.Parse((string)node, CultureInfo.InvariantCulture);

        public static int Int(object node) => int.Parse((string)node, CultureInfo.InvariantCulture);

        public static Vector2 Vector(object node) => new Vector2(Float(Map(node)["x"]), Float(Map(node)["y"]));

        public static Rect Rect(object node) => new Rect(Float(Map(node)["x"]), Float(Map(node)["y"]), Float(Map(node)["width"]), Float(Map(node)["height"]));

        public static string Write(FormattableString text) => FormattableString.Invariant(text);
    }

    public class AssetImporter : UnityEngine.Object
    {
        public string assetPath { get; internal set; }

        public static AssetImporter GetAtPath(string path)
        {
            return AssetDatabase.ImporterAt(path);
        }
    }

    public class TextureImporter : AssetImporter
    {
        internal readonly Texture2D texture = new Texture2D(1, 1);
        internal readonly List<Sprite> sprites = new List<Sprite>();
        private readonly Dictionary<string, Sprite> spritesByName = new Dictionary<string, Sprite>();
        private readonly List<TextureImporterPlatformSettings> platforms = new List<TextureImporterPlatformSettings>();
        private List<SpriteMetaData> sheet = new List<SpriteMetaData>();
        private int alignment;

        public bool isReadable { get; set; }
        public bool mipmapEnabled { get; set; } = true;
        public TextureImporterCompression textureCompression { get; set; } = TextureImporterCompression.Compressed;
        public SpriteImportMode spriteImportMode { get; set; } = SpriteImportMode.Single;
        public Vector2 spritePivot { get; set; } = new Vector2(0.5f, 0.5f);

        public SpriteMetaData[] spritesheet
        {
            get => sheet.ToArray();
            set => sheet = value.ToList();
        }

        public void SetPlatformTextureSettings(TextureImporterPlatformSettings platformSettings)
        {
            platforms.RemoveAll(p => p.name == platformSettings.name);
            platforms.Add(platformSettings);
        }

        public void SaveAndReimport()
        {
            WriteMeta();
            AssetDatabase.Reload(assetPath);
        }

        internal void Import()
        {
            texture.LoadImage(File.ReadAllBytes(assetPath));
            texture.name = Path.GetFileNameWithoutExtension(assetPath);
            texture.isReadable = isReadable;
            IEnumerable<SpriteMetaData> metas = spriteImportMode == SpriteImportMode.Multiple ? sheet : new[]
            {
                new SpriteMetaData { name = texture.name, rect = new Rect(0, 0, texture.width, texture.height), alignment = alignment, pivot = spritePivot },
            };
            sprites.Clear();
            foreach (SpriteMetaData meta in metas)
            {
                if (!spritesByName.TryGetValue(meta.name, out Sprite sprite))
                {
                    sprite = spritesByName[meta.name] = new Sprite { name = meta.name };
                }
                Vector2 pivot = meta.alignment == (int)SpriteAlignment.Custom ? meta.pivot : new Vector2(0.5f, 0.5f);
                sprite.texture = texture;
                sprite.rect = meta.rect;
                sprite.pivot = new Vector2(pivot.x * meta.rect.width, pivot.y * meta.rect.height);
                sprites.Add(sprite);
            }
        }

        internal void ReadMeta()
        {
            if (!File.Exists(assetPath + ".meta"))
            {
                WriteMeta();
            }
            Dictionary<object, object> data = Yaml.Map(Yaml.Read(File.ReadAllText(assetPath + ".meta"))["TextureImporter"]);
            mipmapEnabled = (string)data["mipmapEnabled"] == "1";
            isReadable = (string)data["isReadable"] == "1";
            textureCompression = (TextureImporterCompression)Yaml.Int(data["textureCompression"]);
            spriteImportMode = (SpriteImportMode)Yaml.Int(data["spriteMode"]);
            alignment = Yaml.Int(data["alignment"]);
            spritePivot = Yaml.Vector(data["spritePivot"]);
            platforms.Clear();
            platforms.AddRange(((List<object>)data["platformSettings"]).Select(Yaml.Map).Select(p => new TextureImporterPlatformSettings
            {
                name = (string)p["buildTarget"],
                overridden = (string)p["overridden"] == "1",
                format = (TextureImporterFormat)Yaml.Int(p["textureFormat"]),
                compressionQuality = Yaml.Int(p["compressionQuality"]),
            }));
            sheet = ((List<object>)Yaml.Map(data["spriteSheet"])["sprites"]).Select(Yaml.Map).Select(s => new SpriteMetaData
            {
                name = (string)s["name"],
                rect = Yaml.Rect(s["rect"]),
                alignment = Yaml.Int(s["alignment"]),
                pivot = Yaml.Vector(s["pivot"]),
            }).ToList();
        }

        private void WriteMeta()
        {
            StringBuilder text = new StringBuilder("fileFormatVersion: 2\nTextureImporter:\n");
            text.Append(Yaml.Write($"  mipmapEnabled: {(mipmapEnabled ? 1 : 0)}\n  isReadable: {(isReadable ? 1 : 0)}\n"));
            text.Append(Yaml.Write($"  textureCompression: {(int)textureCompression}\n  spriteMode: {(int)spriteImportMode}\n"));
            text.Append(Yaml.Write($"  alignment: {alignment}\n  spritePivot: {{x: {spritePivot.x}, y: {spritePivot.y}}}\n"));
            text.Append(platforms.Count == 0 ? "  platformSettings: []\n" : "  platformSettings:\n");
            foreach (TextureImporterPlatformSettings p in platforms)
            {
                text.Append(Yaml.Write($"  - buildTarget: {p.name}\n    overridden: {(p.overridden ? 1 : 0)}\n    textureFormat: {(int)p.format}\n    compressionQuality: {p.compressionQuality}\n"));
            }
            text.Append(sheet.Count == 0 ? "  spriteSheet:\n    sprites: []\n" : "  spriteSheet:\n    sprites:\n");
            foreach (SpriteMetaData s in sheet)
            {
                text.Append(Yaml.Write($"    - name: {s.name}\n      rect: {{x: {s.rect.x}, y: {s.rect.y}, width: {s.rect.width}, height: {s.rect.height}}}\n"));
                text.Append(Yaml.Write($"      alignment: {s.alignment}\n      pivot: {{x: {s.pivot.x}, y: {s.pivot.y}}}\n"));
            }
            File.WriteAllText(assetPath + ".meta", text.ToString());
        }
    }
}
