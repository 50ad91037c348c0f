// Stand-in for the Unity engine: UnityEngine.Resources — assets from the folder `Resources/` beside the
// program: `X.txt` (and Unity's other text extensions) is the TextAsset X, `X.prefab` a GameObject template
// (PrefabLoader), `X.wav/.ogg/.mp3` an AudioClip, `X.mat` a Material. Paths are case-sensitive, '/'-separated,
// without extension; a path with no file gives null. Assets are cached per file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static string s_Root;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static readonly HashSet<string> textExtensions = new HashSet<string>
			{ ".txt", ".bytes", ".json", ".xml", ".csv", ".tsv", ".html", ".htm", ".yaml", ".yml", ".fnt", ".md" };
		static readonly HashSet<string> audioExtensions = new HashSet<string> { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };
		static readonly HashSet<string> textureExtensions = new HashSet<string> { ".png", ".jpg", ".jpeg" };

		/// <summary>The folder assets are read from (hook, not Unity API): `Resources` beside the program
		/// unless set; setting it drops the cache.</summary>
		public static string RootFolder
		{
			get => s_Root ?? (s_Root = Path.Combine(AppContext.BaseDirectory, "Resources"));
			set
			{
				s_Root = value;
				cache.Clear();
			}
		}

		public static Object Load(string path) => Load(path, typeof(Object));

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			path = path.Trim('/');
			int slash = path.LastIndexOf('/');
			string dir = Path.Combine(RootFolder, slash < 0 ? "" : path.Substring(0, slash));
			string name = slash < 0 ? path : path.Substring(slash + 1);
			if (name.Length == 0 || !Directory.Exists(dir)) return null;
			var files = new List<string>();
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == name && AssetType(f) != null) files.Add(f);
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				Object asset = AssetFor(path, f, systemTypeInstance);
				if (asset != null) return asset;
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path, typeof(T)));

		public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		// Every asset of that type in the folder and its subfolders.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var list = new List<Object>();
			string folder = (path ?? "").Trim('/');
			string dir = Path.Combine(RootFolder, folder);
			if (!Directory.Exists(dir)) return list.ToArray();
			var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				if (AssetType(f) == null) continue;
				string rel = Path.GetRelativePath(RootFolder, f).Replace(Path.DirectorySeparatorChar, '/');
				rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				Object asset = AssetFor(rel, f, systemTypeInstance);
				if (asset != null) list.Add(asset);
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		public static void UnloadAsset(Object assetToUnload) { }

		// ---- files ----

		static Type AssetType(string file)
		{
			string ext = Path.GetExtension(file);
			if (ext == ".prefab") return typeof(GameObject);
			if (textExtensions.Contains(ext)) return typeof(TextAsset);
			if (audioExtensions.Contains(ext)) return typeof(AudioClip);
			if (ext == ".mat") return typeof(Material);
			if (textureExtensions.Contains(ext)) return typeof(Texture);
			return null;
		}

		// The asset of `file` if it is (or, for a prefab, carries on its root) the wanted type.
		static Object AssetFor(string resourcePath, string file, Type wanted)
		{
			Type kind = AssetType(file);
			bool component = typeof(Component).IsAssignableFrom(wanted);
			if (!wanted.IsAssignableFrom(kind) && !(component && kind == typeof(GameObject))) return null;
			Object asset = Cached(resourcePath, file, kind);
			if (asset is GameObject go && component) return go.GetComponent(wanted);
			return asset;
		}

		static Object Cached(string resourcePath, string file, Type kind)
		{
			if (cache.TryGetValue(file, out Object asset) && asset) return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			if (kind == typeof(GameObject))
				asset = PrefabLoader.Load(resourcePath, file, t => cache[file] = t);
			else if (kind == typeof(TextAsset))
				asset = new TextAsset(name, File.ReadAllBytes(file));
			else if (kind == typeof(AudioClip))
				asset = AudioClip.OfLength(name, WavLength(file));
			else if (kind == typeof(Material))
				asset = new Material { name = name };
			else
				asset = new Texture { name = name };
			cache[file] = asset;
			return asset;
		}

		// Length in seconds of a PCM .wav file (1 s for other sound files).
		static float WavLength(string file)
		{
			try
			{
				if (!file.EndsWith(".wav")) return 1f;
				byte[] b = File.ReadAllBytes(file);
				int byteRate = BitConverter.ToInt32(b, 28);
				int pos = 12;
				while (pos + 8 <= b.Length)
				{
					string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
					int size = BitConverter.ToInt32(b, pos + 4);
					if (id == "data") return byteRate > 0 ? (float)size / byteRate : 1f;
					pos += 8 + size + (size & 1);
				}
			}
			catch (Exception) { }
			return 1f;
		}
	}
}
