/*
 * Turns a passage's raw text into the text to show and its list of choices. runLogic merges
 * macro-only lines into the following line, keeps only the text of taken if/elseif/else branches,
 * then moves each [[...]] out of the text into links. Each condition is judged by a
 * SetOnConditional item, and every call replaces links.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

//One passage of a Tale: runLogic() resolves its <<if>> blocks and takes out its [[links]] as choices
public class TalePassage {
	/// <summary>
	/// Matches a line made only of one or more &lt;&lt;...&gt;&gt; macros, with optional whitespace
	/// around them.
	/// </summary>
	private static Regex macroLine = new Regex(@"^\s*(<<.*?>>\s*)+$");
	/// <summary>
	/// Splits a condition into variable, operator and value; &lt;= is tried before &lt;, so
	/// "$n&lt;=2" yields "$n", "&lt;=" and "2".
	/// </summary>
	private static Regex condition = new Regex(@"^\s*(\S+?)\s*(==|!=|<=|>=|<|>)\s*(.*?)\s*$");
	//in the order of SetOnConditional.ConditionalItem.Evaluator
	private static string[] operators = { "==", "!=", "<", "<=", ">", ">=" };

	public string name;
	public string text;

	/// <summary>
	/// The choices found by the last runLogic().
	/// </summary>
	public List<TaleLink> links = new List<TaleLink>();

	/// <summary>
	/// One open &lt;&lt;if&gt;&gt;: parentActive is whether the text around it was shown, and taken
	/// is whether one of its branches has already been chosen.
	/// </summary>
	private class Branch {
		public bool parentActive;
		public bool taken;
	}

	public TalePassage(string _name, string _text) {
		name = _name;
		text = _text;
	}

	public string runLogic() {
		links.Clear();

		string resolved = ResolveConditionals(JoinMacroLines(text));

		List<string> kept = new List<string>();
		foreach(string l in resolved.Split('\n')) {
			string line = l;
			bool hadLink = false;
			int start = line.IndexOf("[[");
			while(start != -1) {
				int end = line.IndexOf("]]", start);
				if(end == -1) {
					break;
				}
				AddLink(line.Substring(start + 2, end - start - 2));
				line = line.Remove(start, end + 2 - start);
				hadLink = true;
				start = line.IndexOf("[[");
			}
			// A line that held only links is dropped instead of leaving a blank line.
			if(hadLink && line.Trim().Length == 0) {
				continue;
			}
			kept.Add(line);
		}
		return string.Join("\n", kept.ToArray()).TrimEnd();
	}

	private void AddLink(string link) {
		// The text after the last bar is the passage, so "Go|Hall" gives text "Go" and passage
		// "Hall"; with no bar, bar is -1 and both are the whole link.
		int bar = link.LastIndexOf('|');
		links.Add(new TaleLink(link.Substring(0, bar == -1 ? link.Length : bar).Trim(), link.Substring(bar + 1).Trim()));
	}

	//a line holding nothing but macros leaves no empty line behind
	private static string JoinMacroLines(string source) {
		string[] lines = source.Split('\n');
		StringBuilder joined = new StringBuilder();
		for(int i = 0; i < lines.Length; i++) {
			if(macroLine.IsMatch(lines[i])) {
				// Trimmed and with no newline after it, so the macros run into the start of the
				// next line.
				joined.Append(lines[i].Trim());
			}
			else {
				joined.Append(lines[i]);
				if(i < lines.Length - 1) {
					joined.Append('\n');
				}
			}
		}
		return joined.ToString();
	}

	private static string ResolveConditionals(string source) {
		StringBuilder output = new StringBuilder();
		Stack<Branch> branches = new Stack<Branch>();
		bool active = true;

		int index = 0;
		while(index < source.Length) {
			int open = source.IndexOf("<<", index);
			int close = open == -1 ? -1 : source.IndexOf(">>", open + 2);
			// A macro with no closing >> ends the scan, and the remaining text is kept only if it
			// is shown.
			if(open == -1 || close == -1) {
				if(active) {
					output.Append(source.Substring(index));
				}
				break;
			}
			if(active) {
				output.Append(source.Substring(index, open - index));
			}

			string macro = source.Substring(open + 2, close - open - 2).Trim();
			string keyword = macro.Split(' ')[0];
			string rest = macro.Substring(keyword.Length);

			switch(keyword) {
			case "if": {
				Branch branch = new Branch();
				branch.parentActive = active;
				// Inside a hidden branch the condition is not evaluated, and no branch of this if
				// can be taken.
				branch.taken = active && Evaluate(rest);
				branches.Push(branch);
				active = branch.taken;
				break;
			}
			case "elseif": {
				Branch branch = branches.Peek();
				// Only the first true branch shows; once taken is set, later elseifs stay hidden.
				active = branch.parentActive && !branch.taken && Evaluate(rest);
				branch.taken = branch.taken || active;
				break;
			}
			case "else": {
				Branch branch = branches.Peek();
				active = branch.parentActive && !branch.taken;
				branch.taken = true;
				break;
			}
			case "endif":
				active = branches.Pop().parentActive;
				break;
			default:
				//not a conditional: it stays in the text
				if(active) {
					output.Append(source.Substring(open, close + 2 - open));
				}
				break;
			}
			index = close + 2;
		}
		return output.ToString();
	}

	//"$var OP value", compared exactly as a SetOnConditional item compares
	private static bool Evaluate(string expression) {
		Match match = condition.Match(expression);
		SetOnConditional.ConditionalItem item = new SetOnConditional.ConditionalItem();
		item.variable = match.Groups[1].Value;
		item.value = Utils.StripQuotes(match.Groups[3].Value);
		item.eval = (SetOnConditional.ConditionalItem.Evaluator)System.Array.IndexOf(operators, match.Groups[2].Value);
		return item.EvaluatesTo();
	}
}
