// Stand-in for the Unity engine: UnityEngine.Application (data folder, quit request, URL opening logged).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		// Raised once when Quit() is first called (Unity's event name); the player ends its loop on it.
		public static event Action quitting;

		static bool quitRequested;

		public static bool runInBackground;

		// $GAME_DATA_PATH when set, else ~/.dayMenHid; read on each access and created if missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dayMenHid");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit()
		{
			if (quitRequested) return;
			quitRequested = true;
			quitting?.Invoke();
		}

		public static void OpenURL(string url) { Console.Error.WriteLine("OpenURL: " + url); }
	}
}
