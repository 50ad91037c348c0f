// Stand-in for the Unity engine: UnityEngine.TextAsset — a text file of Resources (`X.txt` is the asset X).
namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset(string name, string text)
		{
			this.name = name;
			this.text = text;
		}

		// The file decoded as UTF-8 (a byte-order mark is dropped, as Unity does).
		public string text { get; }
	}
}
