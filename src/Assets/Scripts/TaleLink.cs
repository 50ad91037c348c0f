/// <summary>
/// A choice of a passage: [[text|passage]].
/// </summary>
public class TaleLink {
	public string text;
	public string passage;

	public TaleLink(string _text, string _passage) {
		text = _text;
		passage = _passage;
	}
}
