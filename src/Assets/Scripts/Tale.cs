using System.Collections.Generic;
using System.Text;

/// <summary>
/// A dialog file: Twee-like passages, each started by a line ":: Name" and running to the next such line.
/// </summary>
public class Tale {
	private TalePassage firstPassage;
	private Dictionary<string, TalePassage> passages = new Dictionary<string, TalePassage>();

	public static Tale parseTaleFile(string text) {
		Tale tale = new Tale();
		string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

		string name = null;
		StringBuilder body = new StringBuilder();
		foreach(string line in lines) {
			if(line.StartsWith("::")) {
				if(name != null) {
					tale.AddPassage(name, body.ToString());
				}
				name = line.Substring(2).Trim();
				body.Length = 0;
			}
			else if(name != null) {
				body.Append(line).Append('\n');
			}
		}
		if(name != null) {
			tale.AddPassage(name, body.ToString());
		}
		return tale;
	}

	private void AddPassage(string name, string text) {
		TalePassage passage = new TalePassage(name, text.TrimStart('\n').TrimEnd());
		if(firstPassage == null) {
			firstPassage = passage;
		}
		passages[name] = passage;
	}

	public bool HasPassage(string name) {
		return name != null && passages.ContainsKey(name);
	}

	/// <summary>
	/// A pointer at the named passage; a null or empty name points at the first passage of the file.
	/// </summary>
	public TalePointer createPointer(string name) {
		if(string.IsNullOrEmpty(name)) {
			return new TalePointer(this, firstPassage);
		}
		return new TalePointer(this, HasPassage(name) ? passages[name] : null);
	}
}
