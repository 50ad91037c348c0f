// Stand-in for RagePixelText (RagePixel's bitmap-font text renderer): it draws nothing. It keeps the raw `text`
// and lays its visible characters out on a fixed glyph grid: a character advances GLYPH_WIDTH + textKerning
// pixels, a line textLeading pixels, words wrap at maxWidth pixels when maxWidth > 0; the pivot is the top-left
// corner. Its size is its Renderer's bounds (centre (w/2, -h/2)); PlainText is the visible text, line by line.
// Markup: <color=r,g,b[,a]>..</color> (0..255 each, or 0..1 when written with a decimal point; a glyph of
// alpha 0 shows as a space in PlainText), <click=id>..</click> and <click=id,dict>..</click> (a TextCollider
// each: a child GameObject named id with a BoxCollider2D over the span's glyphs and a CursorCollider; a `,dict`
// one is also keyed by id in TextColliderDictionary and its object goes under the click it is nested in, or
// else under the last plain click of its line), <split> (a marker, nothing shown); any other complete <tag> is
// not shown. Laying out again destroys the old click objects and makes new ones. Blink settings are kept.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class RagePixelText : MonoBehaviour {
	public enum BlinkStyle { blink, cycle }

	public class TextCollider {
		public CursorCollider cursorCollider;
		// Pixels the span's glyphs hang below its box: none on the fixed grid.
		public int hangValue;
	}

	private const int GLYPH_WIDTH = 5;

	public string text = string.Empty;
	public int textKerning = 1;
	public int textLeading = 12;
	public int maxWidth;
	public Color tintColor = Color.white;
	public RagePixelSpriteSheet spriteSheet;

	public string blinkString = string.Empty;
	public float blinkRate;
	public bool blinkOnNextLine;
	public BlinkStyle blinkStyle;

	public bool meshIsDirty;

	public List<TextCollider> textColliders = new List<TextCollider>();
	public Dictionary<string, TextCollider> TextColliderDictionary = new Dictionary<string, TextCollider>();

	private string plainText = string.Empty;

	public string Text { get { return text; } set { SetText(value); } }

	public string PlainText { get { return plainText; } }

	private class Span {
		public string id;
		public bool dict;
		public int start;
		public int end;
		public int line;
		public Span parent;
		public GameObject gameObject;
	}

	void Awake() {
		refreshMesh(true);
	}

	public void SetText(string newText) {
		text = newText;
		refreshMesh(true);
	}

	public void SetTintColor(Color color) {
		tintColor = color;
	}

	// Lays the text out again when forced or when meshIsDirty.
	public void refreshMesh(bool force) {
		if (!force && !meshIsDirty) return;
		meshIsDirty = false;

		// 1. the visible characters, their alpha and the click spans
		List<char> glyphs = new List<char>();
		List<float> alphas = new List<float>();
		List<Span> spans = new List<Span>();
		Stack<Span> open = new Stack<Span>();
		Stack<float> colors = new Stack<float>();
		Span lastPlain = null;
		int line = 0;
		string raw = text == null ? string.Empty : text;
		for (int i = 0; i < raw.Length; i++) {
			char c = raw[i];
			int close = c == '<' ? raw.IndexOf('>', i) : -1;
			if (close != -1 && raw.IndexOfAny(new char[] { '<', '\n' }, i + 1, close - i - 1) != -1) close = -1;
			if (close == -1) {
				if (c == '\r') continue;
				glyphs.Add(c);
				alphas.Add(colors.Count > 0 ? colors.Peek() : 1f);
				if (c == '\n') line++;
				continue;
			}
			string tag = raw.Substring(i + 1, close - i - 1);
			i = close;
			if (tag.StartsWith("color=")) {
				colors.Push(ParseAlpha(tag.Substring(6)));
			} else if (tag == "/color") {
				if (colors.Count > 0) colors.Pop();
			} else if (tag.StartsWith("click=")) {
				string[] parts = tag.Substring(6).Split(',');
				Span span = new Span();
				span.id = parts[0];
				span.dict = parts.Length > 1 && parts[1].Trim() == "dict";
				span.start = glyphs.Count;
				span.end = -1;
				span.line = line;
				span.parent = open.Count > 0 ? open.Peek() : (span.dict && lastPlain != null && lastPlain.line == line ? lastPlain : null);
				if (!span.dict) lastPlain = span;
				spans.Add(span);
				open.Push(span);
			} else if (tag == "/click") {
				if (open.Count > 0) open.Pop().end = glyphs.Count;
			}
		}
		foreach (Span span in open) span.end = glyphs.Count;

		// 2. the grid: row and column of every character (a line break takes a place at the end of its row)
		int advance = GLYPH_WIDTH + textKerning;
		int maxColumns = maxWidth > 0 && advance > 0 ? Mathf.Max(1, maxWidth / advance) : 0;
		int[] rows = new int[glyphs.Count + 1];
		int[] columns = new int[glyphs.Count + 1];
		int row = 0, column = 0;
		for (int i = 0; i < glyphs.Count; i++) {
			if (glyphs[i] == '\n') {
				rows[i] = row;
				columns[i] = column;
				row++;
				column = 0;
				continue;
			}
			if (maxColumns > 0 && glyphs[i] != ' ') {
				bool wordStart = i == 0 || glyphs[i - 1] == ' ' || glyphs[i - 1] == '\n';
				int wordLength = 0;
				while (i + wordLength < glyphs.Count && glyphs[i + wordLength] != ' ' && glyphs[i + wordLength] != '\n') wordLength++;
				if ((wordStart && column > 0 && column + wordLength > maxColumns) || column >= maxColumns) {
					row++;
					column = 0;
				}
			}
			rows[i] = row;
			columns[i] = column;
			column++;
		}
		rows[glyphs.Count] = row;
		columns[glyphs.Count] = column;

		// 3. the plain text and the size
		StringBuilder plain = new StringBuilder();
		int widest = 0;
		int lineLength = 0;
		for (int i = 0; i < glyphs.Count; i++) {
			if (glyphs[i] == '\n' || (i > 0 && rows[i] != rows[i - 1] && glyphs[i - 1] != '\n')) {
				plain.Append('\n');
				lineLength = 0;
			}
			if (glyphs[i] == '\n') continue;
			plain.Append(alphas[i] > 0 ? glyphs[i] : ' ');
			lineLength++;
			widest = Mathf.Max(widest, lineLength);
		}
		plainText = plain.ToString();
		int lines = glyphs.Count == 0 ? 0 : row + 1;
		float width = widest * advance;
		float height = lines * textLeading;
		if (GetComponent<Renderer>() == null) gameObject.AddComponent<Renderer>();
		GetComponent<Renderer>().SetLocalBounds(new Vector3(width * 0.5f, -height * 0.5f, 0), new Vector3(width, height, 0));

		// 4. the click objects
		foreach (TextCollider old in textColliders) {
			if (old.cursorCollider.transform.parent == transform) Destroy(old.cursorCollider.gameObject);
		}
		List<TextCollider> plainColliders = new List<TextCollider>();
		List<TextCollider> dictColliders = new List<TextCollider>();
		Dictionary<string, TextCollider> dictionary = new Dictionary<string, TextCollider>();
		foreach (Span span in spans) {
			int minRow = rows[span.start], maxRow = rows[span.start];
			int minColumn = columns[span.start], maxColumn = columns[span.start] - 1;
			for (int i = span.start; i < span.end; i++) {
				if (glyphs[i] == '\n') continue;
				if (maxColumn < minColumn) {
					minRow = maxRow = rows[i];
					minColumn = maxColumn = columns[i];
				}
				minRow = Mathf.Min(minRow, rows[i]);
				maxRow = Mathf.Max(maxRow, rows[i]);
				minColumn = Mathf.Min(minColumn, columns[i]);
				maxColumn = Mathf.Max(maxColumn, columns[i]);
			}
			float left = minColumn * advance, right = (maxColumn + 1) * advance;
			float top = -minRow * textLeading, bottom = -(maxRow + 1) * textLeading;

			span.gameObject = new GameObject(span.id);
			span.gameObject.transform.parent = span.parent != null ? span.parent.gameObject.transform : transform;
			span.gameObject.transform.localPosition = Vector3.zero;
			BoxCollider2D box = span.gameObject.AddComponent<BoxCollider2D>();
			box.size = new Vector2(right - left, top - bottom);
			box.offset = new Vector2((left + right) * 0.5f, (top + bottom) * 0.5f);

			TextCollider textCollider = new TextCollider();
			textCollider.cursorCollider = span.gameObject.AddComponent<CursorCollider>();
			textCollider.cursorCollider.Colliders.Add(box);
			if (span.dict) {
				dictColliders.Add(textCollider);
				dictionary[span.id] = textCollider;
			} else {
				plainColliders.Add(textCollider);
			}
		}
		// the plain clicks first, in order, so that textColliders[i] is the i-th plain click (menu line i)
		plainColliders.AddRange(dictColliders);
		textColliders = plainColliders;
		TextColliderDictionary = dictionary;
	}

	// The alpha of a <color=r,g,b[,a]> value (0..255, or 0..1 when written with a decimal point).
	private static float ParseAlpha(string value) {
		string[] parts = value.Split(',');
		if (parts.Length < 4) return 1f;
		float a;
		if (!float.TryParse(parts[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a)) return 1f;
		return parts[3].Contains(".") ? a : a / 255f;
	}
}
