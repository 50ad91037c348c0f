/// <summary>
/// How a tag string matches a tag: not at all, as the tag, or as its end-tag.
/// </summary>
public enum TAG_RESPONSE {
	/// <summary>
	/// Also the result when the named validator method cannot be found.
	/// </summary>
	INVALID,
	VALID,
	VALID_END
}
