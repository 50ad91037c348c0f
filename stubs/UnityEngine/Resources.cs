// Stand-in for the Unity engine: UnityEngine.Resources — assets from the folder `Resources/` beside the
// program: `X.txt` is the TextAsset X, `X.prefab` a GameObject template (PrefabLoader), `X.wav` the AudioClip X
// (its name and length, from the header; the sound itself is never played); there is no art. Paths are case-sensitive, '/'-separated, without extension; a path with no file gives null. Assets
// are cached per file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string RootFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));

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

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path, typeof(T)));

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T))) list.Add((T)o);
			return list.ToArray();
		}

		// Every asset of that type in the folder and its subfolders.
		static Object[] LoadAll(string path, Type systemTypeInstance)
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

		// ---- files ----

		static Type AssetType(string file)
		{
			string ext = Path.GetExtension(file);
			if (ext == ".prefab") return typeof(GameObject);
			if (ext == ".txt") return typeof(TextAsset);
			if (ext == ".wav") return typeof(AudioClip);
			return null;
		}

		// The asset of `file` if it is of the wanted type.
		static Object AssetFor(string resourcePath, string file, Type wanted)
		{
			Type kind = AssetType(file);
			return wanted.IsAssignableFrom(kind) ? Cached(resourcePath, file, kind) : null;
		}

		static Object Cached(string resourcePath, string file, Type kind)
		{
			if (cache.TryGetValue(file, out Object asset) && asset) return asset;
			string name = Path.GetFileNameWithoutExtension(file);
			if (kind == typeof(GameObject))
				asset = PrefabLoader.Load(resourcePath, file, t => cache[file] = t);
			else if (kind == typeof(AudioClip))
				asset = AudioClip.Create(name, WavSeconds(File.ReadAllBytes(file)));
			else
				asset = new TextAsset(name, File.ReadAllText(file));
			cache[file] = asset;
			return asset;
		}

		// A PCM .wav: the bytes of its data chunk over its bytes per second (the header's field at 28).
		static float WavSeconds(byte[] wav)
		{
			int byteRate = BitConverter.ToInt32(wav, 28);
			for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
				if (wav[at] == 'd' && wav[at + 1] == 'a' && wav[at + 2] == 't' && wav[at + 3] == 'a')
					return byteRate == 0 ? 0f : (float)BitConverter.ToInt32(wav, at + 4) / byteRate;
			return 0f;
		}
	}
}
