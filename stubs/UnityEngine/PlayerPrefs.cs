// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, read from <persistentDataPath>/playerprefs.txt
// (one "key<TAB>value" a line); nothing in the project writes it.
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		public static string GetString(string key)
		{
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
				{
					int tab = line.IndexOf('\t');
					if (tab > 0 && line.Substring(0, tab) == key) return line.Substring(tab + 1);
				}
			return "";
		}
	}
}
