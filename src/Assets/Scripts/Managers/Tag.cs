using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

public class TagCheckResult {
	/// <summary>
	/// The tag string that contains the name of the tag and parameters.
	/// </summary>
	public string tagString;

	/// <summary>
	/// The tag specified by the tag string.
	/// </summary>
	public Tag tag;

	/// <summary>
	/// Returns the fields (or parameters) from the tagString
	/// </summary>
	public TagFieldResult Fields { get { return tag.GetFieldsFromTag (tagString); } private set { } }

	/// <summary>
	/// The response fromm a tag string against a tag.
	/// </summary>
	public TAG_RESPONSE response;
}

public class TagFieldResult {
	/// <summary>
	/// The components of the tag string (identifiers without parameters).
	/// </summary>
	public List<string> Components;

	/// <summary>
	/// The parameters of a tag, with a corresponding keyword (matches any evaluated string).
	/// </summary>
	public Dictionary<string, string> Evaluated;
}

/// <summary>
/// Validators are private static methods of Tag looked up by name. Open and close handlers are
/// looked up by name on the target passed in.
/// </summary>
public class Tag {
	public const string TAG_PREFIX = "<";
	public const string TAG_END_PREFIX = "/";
	public const string TAG_POSTFIX = ">";
	public const string TAG_PARAMETER_START = "=";

	/// <summary>
	/// The main string that the tag uses to determine what to display.
	/// </summary>
	public string identifier;

	/// <summary>
	/// The function to be called when the tag is first detected when parsing strings.
	/// </summary>
	public string onOpen;

	/// <summary>
	/// The function to be called when the end-tag is detected when parsing strings.
	/// </summary>
	public string onClose;

	/// <summary>
	/// The function that is called to determine if a tag string should match with this tag. 
	/// <para>Default behaviour checks if the tag string is 'Tag', or '/Tag', where 'Tag' is the identifier.</para>
	/// <para>If other functionality is desired for non-stringed tags, a new function that accepts (TagString, Identifier) is required.</para>
	/// </summary>
	public string isValid = "CheckTagString";

	public Tag(string ident, string open, string close, string valid = "CheckTagString") {
		this.identifier = ident;
		this.onOpen = open;
		this.onClose = close;
		this.isValid = valid;
	}

	public TAG_RESPONSE Valid(string tagString) {
		// Only private static methods match. An unknown name yields INVALID instead of throwing,
		// and the instance argument is ignored for a static method.
		MethodInfo isValidMethod = typeof(Tag).GetMethod(isValid, BindingFlags.Static | BindingFlags.NonPublic);
		if(isValidMethod != null) {
			return (TAG_RESPONSE)isValidMethod.Invoke (this, new object[] { tagString, identifier });
		}
		return TAG_RESPONSE.INVALID;
	}

	public object Open(object target, TagCheckResult result, BindingFlags binding = BindingFlags.NonPublic | BindingFlags.Instance) {
		return Utils.InvokeToTarget (onOpen, target, new object[] { result }, binding);
	}

	public object Close(object target, BindingFlags binding = BindingFlags.NonPublic | BindingFlags.Instance) {
		return Utils.InvokeToTarget (onClose, target, null, binding);
	}

	private static TAG_RESPONSE CheckTagString(string tagString, string tagName) {
		if (tagString.Equals (TAG_PREFIX + tagName + TAG_POSTFIX))
			return TAG_RESPONSE.VALID;
		if (tagString.Equals (TAG_PREFIX + TAG_END_PREFIX + tagName + TAG_POSTFIX))
			return TAG_RESPONSE.VALID_END;
		return TAG_RESPONSE.INVALID;
	}

	/// <summary>
	/// Never yields VALID_END. Any tag string that starts with "&lt;" plus the token matches,
	/// including longer names.
	/// </summary>
	private static TAG_RESPONSE CheckTagToken(string tagString, string token) {
		if (tagString.StartsWith (Tag.TAG_PREFIX + token) && tagString.Contains (Tag.TAG_POSTFIX)) {
			return TAG_RESPONSE.VALID;
		} else {
			return TAG_RESPONSE.INVALID;
		}
	}

	/// <summary>
	/// This is a prefix match, so "&lt;colorful&gt;" also matches "color". CheckTags sorts longer
	/// identifiers first so that the more specific tag wins.
	/// </summary>
	private static TAG_RESPONSE CheckTagStringWithParameters(string tagString, string tagName) {
		if (tagString.StartsWith (Tag.TAG_PREFIX + tagName) && tagString.Contains (Tag.TAG_POSTFIX))
			return TAG_RESPONSE.VALID;
		if (tagString.Equals (Tag.TAG_PREFIX + TAG_END_PREFIX + tagName + TAG_POSTFIX))
			return TAG_RESPONSE.VALID_END;
		return TAG_RESPONSE.INVALID;
	}

	/// <summary>
	/// With no tags, only the generic "&lt;...&gt;" shape test applies, so any tag-shaped text is
	/// skipped.
	/// </summary>
	public static bool CheckToSkipTag(ref int index, string text) {
		TagCheckResult garbage;
		bool tagCheck = CheckTags (new List<Tag> (), ref index, text, out garbage);
		if (tagCheck) {
			Debug.Log ("Skipping tag " + garbage.tagString);
		}
		return tagCheck;
	}

	/// <summary>
	/// Longer identifiers sort first and nulls sort last.
	/// </summary>
	public static int CompareTagIdentifier(Tag one, Tag two) {
		if (one == null && two != null)
			return 1;
		if (two == null && one != null)
			return -1;
		if (one == null && two == null)
			return 0;

		return two.identifier.Length.CompareTo (one.identifier.Length);
	}

	/// <summary>
	/// index must point at the '&lt;'. On success index is left on the closing '&gt;', not past it:
	/// text "ab&lt;b&gt;c" with index 2 gives tagString "&lt;b&gt;" and index 4.
	/// </summary>
	public static bool CheckTags(List<Tag> tags, ref int index, string text, out TagCheckResult result) {
		result = new TagCheckResult ();

		result.response = TAG_RESPONSE.INVALID;
		result.tag = null;
		result.tagString = text.Substring (index);

		// Sorts the caller's list in place.
		tags.Sort (Tag.CompareTagIdentifier);

		foreach (Tag t in tags) {
			if (t == null)
				continue;

			if (result.tagString.Contains (TAG_POSTFIX)) {
				result.tagString = result.tagString.Substring (0, result.tagString.IndexOf (TAG_POSTFIX)+1);

				switch (t.Valid (result.tagString)) {
				case TAG_RESPONSE.VALID_END:
					result.response = TAG_RESPONSE.VALID_END;
					result.tag = t;
					index = index + result.tagString.IndexOf (TAG_POSTFIX);
					return true;
				case TAG_RESPONSE.VALID:
					result.response = TAG_RESPONSE.VALID;
					result.tag = t;
					index = index + result.tagString.IndexOf (TAG_POSTFIX);
					return true;
				}
			}
		}

		// Fallback: text that reaches a '>' before any further '<' counts as a tag even when no
		// Tag matches. It returns true with tag null and response INVALID. For example, "<x<y>" is
		// not a tag.
		if(result.tagString.Length > 1) {
			string checkTag = result.tagString.Substring (1);
			int begin = checkTag.IndexOf (TAG_POSTFIX);
			if (begin != -1 && (begin < checkTag.IndexOf (TAG_PREFIX) || !checkTag.Contains (TAG_PREFIX))) {
				result.tagString = result.tagString.Substring (0, Mathf.Max(0,result.tagString.IndexOf (TAG_POSTFIX)+1));
				index = index + result.tagString.IndexOf (TAG_POSTFIX);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Splits the given tag string into its components and its parameters (name=value pairs, values may be quoted).
	/// </summary>
	/// <returns>The fields of the tag.</returns>
	/// <param name="tag">Tag string.</param>
	public TagFieldResult GetFieldsFromTag(string tag) {
		TagFieldResult result = new TagFieldResult ();
		result.Components = new List<string> ();
		result.Evaluated = new Dictionary<string, string> ();

		// Drops the first and last characters, which are expected to be '<' and '>'.
		tag = tag.Substring (1, tag.Length - 2);
		tag = tag.Trim ();
		string[] commands = tag.Split (' ');
		string current = null;

		for (int i = 0; i < commands.Length; i++) {
			if (commands [i].Equals (identifier))
				continue;

			if (commands [i].Contains (TAG_PARAMETER_START)) {
				string[] pair = commands [i].Split (TAG_PARAMETER_START.ToCharArray ());
				current = pair [0];
				string value = pair [1];
				// A quoted value containing spaces was cut apart by the split, so words are
				// rejoined until one ends in a quote. `<say text="hi there">` gives text = hi
				// there.
				if(pair[1][0] == '"' && pair[1][pair[1].Length-1] != '"') {
					i++;
					for (; i < commands.Length; i++) {
						value = value + " " + commands [i];
						if (commands [i].Length > 0 && commands [i] [commands [i].Length - 1] == '"')
							break;
					}
				} else {
					value = pair[1];
				}
				// Every quote is removed, including inner ones. A repeated parameter name throws
				// on Add.
				value = value.Replace ("\"", string.Empty);
				result.Evaluated.Add (current, value);
			} else {
				result.Components.Add (commands [i]);
			}
		}
		return result;
	}

	public string[] GetParametersFromTag(string tag) {
		// Takes the text between the first '=' and the last character and splits it on commas:
		// "<color=128,128,128>" gives three "128" strings.
		int start = tag.IndexOf (TAG_PARAMETER_START) + 1;
		string toReturn = tag.Substring (start, tag.Length - start - 1);
		return toReturn.Split (',');
	}
}
