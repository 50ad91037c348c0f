/*
 * Turns inspector-defined action scripts for a set menu object into game effects. Awake builds a
 * table of Tag entries that pair a tag keyword with the name of a private handler method in this
 * class, and fills ActionList, ClipList and RolloverText from UserActions. Awake therefore has to
 * run before Trigger. Trigger looks up the script lines stored for a tag and passes each to
 * CheckLineAgainstTags. That method walks the "<...>" tags in a line and has Tag.Open or Tag.Close
 * call the matching handler on this object with non-public instance binding flags. The handlers
 * read the tag's fields and drive SceneManager, Memory, AudioManager and AnimationManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A few defaults, but alots of customized bits to assign some custom code to a set menu object.
/// </summary>
public class SetTag : MonoBehaviour
{
	

	/// <summary>
	/// One inspector entry: the tag key it answers to, an optional sound clip, the script lines to
	/// run, and optional rollover text.
	/// </summary>
	[Serializable]
	public class Action
	{
	    public string tag;
		public string clip;
	    public string[] actions;
		public string rollover = string.Empty;
	}

	[Serializable]
	public class CustomSetMenuLayout
	{
		public SetTag[] up;
		public SetTag[] down;
		public SetTag[] left;
		public SetTag[] right;
		public bool noLinkIfBlank;
		public bool linkNavigationIfBlank;
	}

    public string descriptiveName = string.Empty;
    public string highlightScript;
    public string unhighlightScript;
	public Action[] UserActions;
	/// <summary>
	/// Built in Awake, so it is null before then; keyed by tag, plus "highlight" and "unhighlight"
	/// when those scripts are non-empty.
	/// </summary>
	public Dictionary<string, string[]> ActionList;
	public Dictionary<string, string> ClipList;
	public Dictionary<string, string> RolloverText;
	public CustomSetMenuLayout manualMenu;
	public bool automatic;
	public bool alwaysAutomatic;
	public bool combineHighlights;
	public bool noChildHighlights;
	public bool alwaysActive;
	public Vector2 interactionMenuOffset;
	public Vector2 interactionMenuMouseOffset;
    /// <summary>
    /// Set only together with forceTag in ForceTag and never cleared in this class, so every later
    /// Trigger runs this tag instead of the one asked for.
    /// </summary>
    private string forceTagString = string.Empty;

	/// <summary>
	/// When assigned, Trigger calls this and returns before any tag lookup, forced tag or script
	/// line is used.
	/// </summary>
	public System.Action overrideTrigger;

	/// <summary>
	/// Keyword-to-handler table; CheckLineAgainstTags matches line text against it.
	/// </summary>
	List<Tag> tags;
	bool forceTag = false;


	private void Awake()
	{
		// The second argument of each entry must match a private method name below taking a
		// TagCheckResult; the fourth names the check routine Tag uses to match the text.
		tags = new List<Tag>();

		tags.Add(new Tag("loadDialog", "LoadDialog", null, "CheckTagStringWithParameters"));
        tags.Add(new Tag("set", "SetVariable", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("loadSet", "LoadSet", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("continue", "Continue", null, "CheckTagString"));
		tags.Add(new Tag("newGame", "NewGame", null, "CheckTagString"));
		tags.Add(new Tag("show", "ShowObject", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("hide", "HideObject", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("refresh", "RefreshSetMenu", null, "CheckTagString"));
		tags.Add(new Tag("scroll", "Scroll", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("setScrollValues", "SetScrollValues", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("advanceAct", "AdvanceAct", null, "CheckTagString"));
		tags.Add(new Tag("playMusic", "PlayMusic", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("sendMessage", "SendMessageToTarget", null, "CheckTagStringWithParameters"));
		// The "$" token sends a stored variable's text back through CheckLineAgainstTags, so tags
		// can be kept in Memory and expanded later.
		tags.Add(new Tag("$", "CheckVariableForTags", null, "CheckTagToken"));
		tags.Add(new Tag("profileBox", "ProfileBox", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("playAnim", "PlayAnimation", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("stopAnim", "StopAnimation", null, "CheckTagStringWithParameters"));
		tags.Add(new Tag("warp", "Warp", null, "CheckTagStringWithParameters"));

		ActionList = new Dictionary<string, string[]>();
		ClipList = new Dictionary<string, string>();
		RolloverText = new Dictionary<string, string>();

		// For duplicate tags the first entry's actions and clip win and later ones are only
		// logged, but rollover text is checked separately: the first non-empty rollover for a tag
		// is kept, even if it comes from a later duplicate.
		if (UserActions != null)
		{
			foreach (Action action in UserActions)
			{
				if (!ActionList.ContainsKey(action.tag))
				{
					ActionList.Add(action.tag, action.actions);
					// An empty clip adds no ClipList entry, so TriggerClip returns false for that
					// tag.
					if (action.clip != string.Empty)
						ClipList.Add(action.tag, action.clip);
				}
				else
					UnityEngine.Debug.Log("Duplcate tag: Multiple instances of " + action.tag + " in " + this.gameObject.name + " > Set Tag");

				if (!RolloverText.ContainsKey(action.tag))
				{
					if (action.rollover != string.Empty)
						RolloverText.Add(action.tag, action.rollover);
				}
			}
		}

		// Dictionary.Add throws on a duplicate key, so a UserActions entry tagged "highlight" or
		// "unhighlight" cannot be combined with a non-empty script field of the same name.
		if (this.highlightScript != string.Empty)
		{
			ActionList.Add("highlight", new string[]{ this.highlightScript });
		}
		if (this.unhighlightScript != string.Empty)
		{
			ActionList.Add("unhighlight", new string[]{ this.unhighlightScript });
		}

	}

	/// <summary>
	/// Each evaluated field becomes a Memory string: a value starting with '$' is read as a
	/// variable name and its stored value is copied. For example, key "a" with value "$b" stores
	/// the value of "$b" under "a", and value "1" stores "1".
	/// </summary>
	private void SetVariable (TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		List<string> keys = new List<string>(fields.Evaluated.Keys);
		foreach (string key in keys)
		{
            if (fields.Evaluated[key].Length > 0 && fields.Evaluated[key][0] == '$')
            {
                //Set to another config variable
                Memory.SetString(key, Memory.GetString(fields.Evaluated[key]));
            }
            else
            {
                //Set to a direct string value
                Memory.SetString(key, fields.Evaluated[key]);
            }
        }
	}

	/// <summary>
	/// Queues the "automatic" action for the next frame when this object is in the set menu's
	/// active region. Unless alwaysAutomatic is set, the flag is cleared on the first call whether
	/// or not it fired, so a one-shot object gets only that one chance.
	/// </summary>
	public void CheckAutomatic()
	{

		if (automatic && SceneManager.Instance.setMenu.InActiveRegion(this.gameObject))
		{
        	StartCoroutine(TriggerNextFrame("automatic"));
		}
		if (alwaysAutomatic == false)
			automatic = false;
	}

	/// <summary>
	/// Runs the optional "setScrolling" action a frame later, but only if one was defined and the
	/// object is in the active region.
	/// </summary>
	public void SetScroll()
	{
		if (ActionList.ContainsKey("setScrolling"))
		{
			if (SceneManager.Instance.setMenu.InActiveRegion(this.gameObject))
        		StartCoroutine(TriggerNextFrame("setScrolling"));
		}			
	}
	
	/// <summary>
	/// Resumes the stored "currentSet" with locals cleared; a null value starts a new game instead.
	/// </summary>
	private void Continue()
	{
		if (Memory.GetString("currentSet") != null)
		{
			SceneManager.Instance.LoadSet(Memory.GetString("currentSet"), clearLocals:true);
		}
		else
			SceneManager.Instance.NewGame();

	}

	 /// <summary>
	 /// Waiting until the end of the frame defers Trigger until after the current frame's updates
	 /// and rendering.
	 /// </summary>
	 public IEnumerator TriggerNextFrame(string action)
	 {
	     yield return new WaitForEndOfFrame();
	     Trigger(action);
	 }
	 
	private void NewGame()
	{
		SceneManager.Instance.NewGame();
	}

	/// <summary>
	/// Plays the clip bound to the tag, if any, and returns true only when one was played.
	/// </summary>
	public bool TriggerClip(string tag)
	{
		if (ClipList.ContainsKey(tag))
		{
			AudioManager.Instance.PlaySound(ClipList[tag], 1, false, 0, 0, false, 0, 0, string.Empty, 0, -1, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The tag, after any forced replacement, must be a key in ActionList, because the indexer
	/// throws for a missing key.
	/// </summary>
	public void Trigger(string tag)
	{

		//This is the hook for scripts to ask to trigger this tag without
		//The caller script worrying about what needs to be listed to make it trip
		if (overrideTrigger != null)
		{
			overrideTrigger();
			return;
		}

		//The "right answer" option has priority and can be forced by another script
		if (forceTag)
			tag = forceTagString;
		//Trigger this tag and activate this script
		string[] checkLines = ActionList[tag];


		foreach (string checkLine in checkLines)
		{
			CheckLineAgainstTags(checkLine);	
		}

	}

	/// <summary>
	/// Each pass trims the line to its first '&lt;' and matches a tag at index 0. On a match it
	/// cuts the matched text and dispatches it; on a miss the whole rest of the line is dropped.
	/// For example, "x&lt;refresh&gt;y&lt;set:a=1&gt;" runs refresh, then continues with
	/// "y&lt;set:a=1&gt;", which is trimmed to "&lt;set:a=1&gt;" on the next pass. Text between
	/// tags is ignored.
	/// </summary>
	void CheckLineAgainstTags(string checkLine)
	{
		//<var:item.picture.coin><playAnim:target:name:loop>
		if (checkLine != null && checkLine.IndexOf("<"[0]) != -1)
		{
			do
			{
				//We got tags to chew on.  Lets find all the tags in this checkLine and do something with those tags
				int index = 0;
				checkLine = checkLine.Substring(checkLine.IndexOf("<"[0]));
				TagCheckResult result;
				if (Tag.CheckTags(tags, ref index, checkLine, out result))
				{
					//This is a valid tag, close out the script
					//First, clear out this tag from the checkLine so we don't double check it next
					checkLine = checkLine.Substring(result.tagString.Length);
					switch (result.response)
					{
						case TAG_RESPONSE.VALID:
							// VALID opens the handler with the parsed result; VALID_END closes it.
							// Any other response dispatches nothing, but its text has already been
							// cut from the line.
							result.tag.Open(this, result, BindingFlags.Instance | BindingFlags.NonPublic);
						break;

						case TAG_RESPONSE.VALID_END:
						//Likely cause: If a valid end and end couldn't be found, the text is extremely screwed up
							result.tag.Close(this, BindingFlags.Instance | BindingFlags.NonPublic);
						break;
				}
				}
				else
				{
                    // A failed match ends processing of the line, so tags after an unrecognised
                    // one never run.
                    checkLine = null;
				}
			}
			while (checkLine != null && checkLine.IndexOf("<"[0]) != -1)
				;
		}

	}

	/// <summary>
	/// Parses the fields again from tagString instead of using result.Fields; "node" is optional
	/// and stays null when absent.
	/// </summary>
	void LoadDialog(TagCheckResult result)
	{
		TagFieldResult fields = result.tag.GetFieldsFromTag(result.tagString);
		if (fields.Evaluated.ContainsKey("path"))
		{
			string nodeName = null;
			if (fields.Evaluated.ContainsKey("node"))
				nodeName = fields.Evaluated["node"];
			SceneManager.Instance.LoadDialog(fields.Evaluated["path"], nodeName, null, true, false, false);
		}

	}

	/// <summary>
	/// Missing or unparsable x and y become 0, because TryParse writes 0 on failure.
	/// </summary>
	void LoadSet(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("path"))
		{
			float x = 0;
			float y = 0;
			string continueNode = string.Empty;
			string continuePath = string.Empty;
			string additionalSetup = string.Empty;

			if (fields.Evaluated.ContainsKey("x"))
				float.TryParse(fields.Evaluated["x"], out x);
			if (fields.Evaluated.ContainsKey("y"))
				float.TryParse(fields.Evaluated["y"], out y);
			if (fields.Evaluated.ContainsKey("continueNode"))
				continueNode = fields.Evaluated["continueNode"];
			if (fields.Evaluated.ContainsKey("continuePath"))
				continuePath = fields.Evaluated["continuePath"];
			if (fields.Evaluated.ContainsKey("additionalSetup"))
				additionalSetup = fields.Evaluated["additionalSetup"].Replace("[","<").Replace("]",">").Replace("|","=");
			
			SceneManager.Instance.LoadSet(fields.Evaluated["path"], clearLocals:true, x:x, y:y, setupPath:continuePath, setupNode:continueNode, additionalSetup:additionalSetup, blockMusic:false);

		}

		
	}

	/// <summary>
	/// Makes every later Trigger on this object run the given tag; the change stays until forceTag
	/// is reset.
	/// </summary>
	public void ForceTag(string tag)
	{
		this.forceTag = true;
		this.forceTagString = tag;
	}

	/// <summary>
	/// Components[0] names the variable. Its stored value, with one pair of surrounding double
	/// quotes removed, is parsed as a tag line; for example, "\"&lt;refresh&gt;\"" becomes
	/// "&lt;refresh&gt;". Empty names and empty values do nothing.
	/// </summary>
	void CheckVariableForTags(TagCheckResult result)
	{
		if (result.Fields.Components[0].Length <= 0)
			return;

		string str = Memory.GetString(result.Fields.Components[0]);
		if (str.Length <= 0)
			return;
		if (str[0] == "\""[0] && str[str.Length - 1] == "\""[0])
			str = str.Substring(1, str.Length - 2);

		CheckLineAgainstTags(str);

	}

	/// <summary>
	/// Volume defaults to 1 (or 0 if the text does not parse). The track name and volume are also
	/// saved to Memory as "currMusic" and "currMusicVolume".
	/// </summary>
	void PlayMusic(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		float volume = 1;

		if (fields.Evaluated.ContainsKey("volume"))
			float.TryParse(fields.Evaluated["volume"], out volume);

		if (fields.Evaluated.ContainsKey("name"))
		{
			AudioManager.Instance.playMusic(fields.Evaluated["name"], volume, 1, false, false, false, false, false);
			Memory.SetString("currMusic", fields.Evaluated["name"]);
			Memory.SetFloat("currMusicVolume", volume);
		}
	}

	/// <summary>
	/// Several settings can be combined in one tag and are applied in the fixed order below. Bare
	/// flags are read from Components and key=value settings from Evaluated.
	/// </summary>
	void ProfileBox(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;

		if (fields.Components.Contains("clearIdle"))
		{
			SceneManager.Instance.profileBox.ClearIdle();
		}

		if (fields.Evaluated.ContainsKey("idleAnims") && fields.Evaluated.ContainsKey("idlePause"))
		{
			string[] animNames = fields.Evaluated["idleAnims"].Trim().Split(new char[]{","[0]});
			string pause = fields.Evaluated["idlePause"];
			if (fields.Evaluated.ContainsKey("idleRange"))
			{
				//Seed the first call wait time between A and B
				float a = 0;
				float b = 0;

				string[] handleTime = fields.Evaluated["idleRange"].Trim().Split(new char[]{","[0]});
				// Anything other than exactly two comma-separated parts makes the whole method
				// return, so none of the later settings in this tag are applied.
				if (handleTime.Length != 2)
					return;
				float.TryParse(handleTime[0], out a);
				float.TryParse(handleTime[1], out b);
				SceneManager.Instance.profileBox.SetIdles(animNames, pause, a, b);
			}
			else
			{
				//Set a 1 - 5 second delay before the animation starts.
				SceneManager.Instance.profileBox.SetIdles(animNames, pause, 1, 5);
			}
		}

		

		if (fields.Evaluated.ContainsKey("target"))
		{
			SceneManager.Instance.profileBox.SetTarget(fields.Evaluated["target"]);
		}

		if (fields.Components.Contains("show"))
		{
			SceneManager.Instance.profileBox.Show(null);
		}

		if (fields.Evaluated.ContainsKey("name"))
		{
			// A name switches the pattern to "lines" and shows the box with that sprite path.
			SceneManager.Instance.profileBox.SetPattern("lines");
			string name = fields.Evaluated["name"];
			SceneManager.Instance.profileBox.Show(spritePath:name);
		}

		//<profileBox:sprite>
		if (fields.Evaluated.ContainsKey("sprite"))
		{
			// The target is cleared before a direct sprite is set.
			SceneManager.Instance.profileBox.SetTarget(string.Empty);
			SceneManager.Instance.profileBox.SetSprite(fields.Evaluated["sprite"]);
		}

		if (fields.Evaluated.ContainsKey("anim"))
		{
			string animName = fields.Evaluated["anim"];
			// A comma-separated list plays the animations as a sequence; a single name plays just
			// that one.
			if (animName.Contains(","))
			{
				string[] animNames = animName.Split(new char[]{","[0]});
				SceneManager.Instance.profileBox.PlayAnimations(animNames);
			}
			else
			{
				SceneManager.Instance.profileBox.PlayAnimation(animName);
			}
		}

		//<profileBox:stop>
		if (fields.Components.Contains("stop"))
		{
			SceneManager.Instance.profileBox.Stop();
		}
		


		if (fields.Components.Contains("hide"))
		{
			SceneManager.Instance.profileBox.Hide();
		}

		if (fields.Evaluated.ContainsKey("pattern"))
		{
			SceneManager.Instance.profileBox.SetPattern(fields.Evaluated["pattern"]);
		}
		if (fields.Evaluated.ContainsKey("color"))
		{
			float time = 0;
			if (fields.Evaluated.ContainsKey("colorTime"))
				float.TryParse(fields.Evaluated["colorTime"], out time);

			// Expects "r,g,b" or "r,g,b,a" in the 0-255 range, with at least three parts. For
			// example, "255,128,0" gives Color(1, 0.502, 0, 1); parts that fail to parse become 0,
			// and alpha stays 255 when absent.
			string[] colorString = fields.Evaluated["color"].Split(new char[]{","[0]});
			int r = 255;
			int g = 255;
			int b = 255;
			int a = 255;
			int.TryParse(colorString[0], out r);
			int.TryParse(colorString[1], out g);
			int.TryParse(colorString[2], out b);
			if (colorString.Length == 4)
				int.TryParse(colorString[3], out a);

			if (fields.Evaluated.ContainsKey("highlight"))
			{
				//It's also got a highlight
				string[] highlightString = fields.Evaluated["highlight"].Split(new char[]{","[0]});
				int hr = 255;
				int hg = 255;
				int hb = 255;
				int ha = 255;
				int.TryParse(highlightString[0], out hr);
				int.TryParse(highlightString[1], out hg);
				int.TryParse(highlightString[2], out hb);
				if (highlightString.Length == 4)
					int.TryParse(highlightString[3], out ha);

				SceneManager.Instance.profileBox.SetColors(new Color(r/255.0f, g/255.0f, b/255.0f, a/255.0f),
				                                           new Color(hr/255.0f, hg/255.0f, hb/255.0f, ha/255.0f), time:time);
			}
			else
			{
				SceneManager.Instance.profileBox.SetColor(new Color(r/255.0f, g/255.0f, b/255.0f, a/255.0f), time:time);
			}
		}
		// Same format as color; "colorTime", when given, applies to both colour settings.
		if (fields.Evaluated.ContainsKey("spriteColor"))
		{
			float time = 0;
			if (fields.Evaluated.ContainsKey("colorTime"))
				float.TryParse(fields.Evaluated["colorTime"], out time);

			string[] colorString = fields.Evaluated["spriteColor"].Split(new char[]{","[0]});
			int r = 255;
			int g = 255;
			int b = 255;
			int a = 255;
			int.TryParse(colorString[0], out r);
			int.TryParse(colorString[1], out g);
			int.TryParse(colorString[2], out b);
			if (colorString.Length == 4)
				int.TryParse(colorString[3], out a);

			SceneManager.Instance.profileBox.SetSpriteColor(new Color(r/255.0f, g/255.0f, b/255.0f, a/255.0f), time:time);
		}

		//<profileBox:idle>
		if (fields.Components.Contains("idle"))
		{
			SceneManager.Instance.profileBox.Idle();
		}


	}

	/// <summary>
	/// Activates the named scene object; the bare "refresh" flag also rebuilds the set menu.
	/// </summary>
	void ShowObject(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("target"))
		{
			SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], true);
		}
		if (fields.Components.Contains("refresh"))
			SceneManager.Instance.RefreshSetMenu();
	}
	
	/// <summary>
	/// Mirror of ShowObject: deactivates the target, with an optional "refresh".
	/// </summary>
	void HideObject(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("target"))
		{
			SceneManager.Instance.SetObjectActive(fields.Evaluated["target"], false);
		}
		if (fields.Components.Contains("refresh"))
			SceneManager.Instance.RefreshSetMenu();
	}
	

	
	
	/// <summary>
	/// Scrolls the scene by (x, y); a missing or unparsable axis counts as 0.
	/// </summary>
	void Scroll(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		Vector2 scroll = Vector2.zero;
		if (fields.Evaluated.ContainsKey("x"))
			float.TryParse(fields.Evaluated["x"], out scroll.x);

		if (fields.Evaluated.ContainsKey("y"))
			float.TryParse(fields.Evaluated["y"], out scroll.y);

		SceneManager.Instance.ScrollScene(scroll);
	}

	/// <summary>
	/// Each of the four bounds defaults to 0 when missing or unparsable before being passed to
	/// SetScrolling.
	/// </summary>
	void SetScrollValues(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		float left = 0;
		float right = 0;
		float up = 0;
		float down = 0;

		if (fields.Evaluated.ContainsKey("left"))
			float.TryParse(fields.Evaluated["left"], out left);

		if (fields.Evaluated.ContainsKey("right"))
			float.TryParse(fields.Evaluated["right"], out right);

		if (fields.Evaluated.ContainsKey("up"))
			float.TryParse(fields.Evaluated["up"], out up);

		if (fields.Evaluated.ContainsKey("down"))
			float.TryParse(fields.Evaluated["down"], out down);

		SceneManager.Instance.SetScrolling(left, right, up, down);
	}

	/// <summary>
	/// Moves to the next act, then loads the warp scene.
	/// </summary>
	void AdvanceAct(TagCheckResult result)
	{
		SceneManager.Instance.AdvanceAct();
		SceneManager.Instance.LoadWarp();
	}

	/// <summary>
	/// The "ch" field is required, since the indexer throws without it. If the stored "$chapter" is
	/// later than the target, progress is wiped, with the configuration saved before and restored
	/// after. For example, stored "3" with ch=1 clears progress, while stored "0" with ch=2 keeps
	/// it.
	/// </summary>
	void Warp (TagCheckResult result)
	{

		int chapter = 0;
		int.TryParse(result.Fields.Evaluated["ch"], out chapter);

		
		string storedAct = Memory.GetString("$chapter");
		int storedActValue = -1;
		int.TryParse(storedAct, out storedActValue);
		
		if (storedActValue > chapter)
		{
			Memory.SaveConfiguration();
			Memory.ClearProgress();
			Memory.RestoreConfiguration();
		}
		
		
		Memory.SetString("$use_warp", "true");
		StartCoroutine(WarpRoutine(chapter));
		
	}
	
	/// <summary>
	/// Loads the defaults for -1, then steps "$chapter" forward ch times, waiting for each act's
	/// defaults before storing the new number. Reaching the act named "MAX" wraps back to 0. An
	/// unparsable stored value counts as 0, so the first step yields 1.
	/// </summary>
	IEnumerator WarpRoutine (int chapter)
	{
		//Initializing all the option set vars that need to happen
		yield return StartCoroutine(SceneManager.Instance.LoadDefaultOptions(-1, false));
		for (int i = 0; i < chapter; i++)
		{
			string act = Memory.GetString("$chapter");
			int actInt = -1;
			int.TryParse(act,out actInt);
			actInt ++;
			if (Utils.ActNameFromInt(actInt) == "MAX")
			{
				actInt = 0;
			}
			yield return StartCoroutine(SceneManager.Instance.LoadDefaultOptions(actInt, false));
			Memory.SetString("$chapter", actInt.ToString());
		}
		
		SceneManager.Instance.LoadWarp();
	}
			
			
	/// <summary>
	/// Lets a script rebuild the set menu through the bare "refresh" tag.
	/// </summary>
	void RefreshSetMenu(TagCheckResult result)
	{
		SceneManager.Instance.RefreshSetMenu();
	}


	/// <summary>
	/// Requires both "target" and "name". A "random" value "a,b" sets min a and max b; a single
	/// value sets only max and leaves min at 0.
	/// </summary>
	void PlayAnimation(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (fields.Evaluated.ContainsKey("target") && fields.Evaluated.ContainsKey("name"))
		{
			string target = fields.Evaluated["target"];
			string name = fields.Evaluated["name"];
			float duration = 0;
			bool random = false;
			float min = 0;
			float max = 0;
			string audioClip = null;

			if (fields.Evaluated.ContainsKey("duration"))
				float.TryParse(fields.Evaluated["duration"], out duration);

			if (fields.Evaluated.ContainsKey("random"))
			{
				random = true;
				string[] minMax = fields.Evaluated["random"].Trim().Split(new char[]{","[0]});
				if (minMax.Length > 1)
				{
					float.TryParse(minMax[0], out min);
					float.TryParse(minMax[1], out max);
				}
				else
				{
					float.TryParse(minMax[0], out max);
				}
			}

			if (fields.Evaluated.ContainsKey("audioClip"))
				audioClip = fields.Evaluated["audioClip"];

			RagePixelSprite.AnimationMode? mode = null;

			// The first flag found, in this order, picks the mode; when none is present, -1 is
			// passed.
			if (fields.Components.Contains("loop"))
				mode = RagePixelSprite.AnimationMode.Loop;
			else if (fields.Components.Contains("reverseLoop"))
				mode = RagePixelSprite.AnimationMode.LoopReverse;
			else if (fields.Components.Contains("pingPong"))
				mode = RagePixelSprite.AnimationMode.PingPong;
			else if (fields.Components.Contains("once"))
				mode = RagePixelSprite.AnimationMode.PlayOnce;
			else if (fields.Components.Contains("reverse"))
				mode = RagePixelSprite.AnimationMode.PlayOnceReverse;

			AnimationManager.Instance.NewAnimation(target:target,
			                                       name:name,
			                                       duration:duration,
			                                       random:random,
			                                       randomMin:min,
			                                       randomMax:max,
			                                       audioClip:audioClip,
			                                       mode:mode == null ? -1 : (int)mode.Value,
			                                       sync:fields.Components.Contains("sync"),
			                                       add:fields.Components.Contains("add"));
		}

	}

	/// <summary>
	/// Quietly does nothing unless both "target" and "message" are present; "messageString", when
	/// given, is sent as the message argument.
	/// </summary>
	private void SendMessageToTarget(TagCheckResult result)
	{
		TagFieldResult fields = result.Fields;
		if (!fields.Evaluated.ContainsKey("target"))
			return;

		string target = fields.Evaluated["target"];

		if (!fields.Evaluated.ContainsKey("message"))
			return;

		string message = fields.Evaluated["message"];
		
		if (fields.Evaluated.ContainsKey("messageString"))
		{
			GameObject.Find(target).SendMessage(message, fields.Evaluated["messageString"]);
		} else {
			GameObject.Find(target).SendMessage(message);
		}
	}
}
