/// <summary>
/// Points at one passage of a Tale.
/// </summary>
public class TalePointer {
	private Tale tale;
	private TalePassage currentPassage;

	public TalePointer(Tale _tale, TalePassage passage) {
		tale = _tale;
		currentPassage = passage;
	}

	public TalePassage getCurrentPassage() {
		return currentPassage;
	}

	public bool containsNode(string name) {
		return tale.HasPassage(name);
	}
}
