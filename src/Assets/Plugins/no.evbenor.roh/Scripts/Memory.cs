/*
 * Keeps the game's key-value state in a static Hashtable of strings, ints, floats and bools,
 * persists it to Memory.rom under the persistent data path, and copies that file in and out of a
 * Saves folder for save slots. The static constructor loads the file on first use; setters mark
 * the table changed, and Flush serializes it as "key : value : type" entries joined by " ; " and
 * passed through Sobscure. Some setters also maintain comma lists of related keys: scene and
 * dialog locals, music unlocks and persistent achievements. LockState snapshots the table so
 * Restore can roll back, and while locked Flush writes the snapshot instead of the live values.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class Memory
{
	// Private static strings
	private const string PARAMETERS_SEPERATOR = ";";
	/// <summary>
	/// Both separators are written with a space on each side, and EscapeNonSeperators puts a
	/// backslash before every bare ":" and ";" in keys and values, so " : " and " ; " only appear
	/// between fields.
	/// </summary>
	private const string KEY_VALUE_SEPERATOR = ":";
	/// <summary>
	/// Hold comma lists of every key containing "#" (dialog) or "%" (scene) set through SetString
	/// or SetInt, for ClearDialogLocals and ClearSceneLocals to delete.
	/// </summary>
	private const string DIALOG_LOCALS = "localDialogVariables";
	private const string SCENE_LOCALS = "localSceneVariables";
  private const string CONFIG = "configVariable";
  /// <summary>
  /// Comma lists grown by SetInt for music_ keys and by SetString for $achPersist_ keys, which
  /// RestoreConfiguration replays after a reset.
  /// </summary>
  private const string MUSIC_UNLOCKS = "musicUnlocks";
  private const string ACH_PERSIST = "achPersist";

	// Private static variables
	private static Hashtable memoryHashtable = new Hashtable();
  /// <summary>
  /// Snapshot taken by LockState; while shouldRestore is true, Serialize writes this table, and
  /// forced SetString calls update it too.
  /// </summary>
  private static Hashtable restoreHashtable = new Hashtable();
	/// <summary>
	/// Set by each setter and by the defaulting getters; Flush writes only when it is set or
	/// forced.
	/// </summary>
	private static bool hashTableChanged = false;
	/// <summary>
	/// Holds the text built by Serialize until Flush writes it, after which Flush swaps in an empty
	/// builder.
	/// </summary>
	private static StringBuilder serializedOutput = new StringBuilder(0);
	private static StringBuilder serializedInput = new StringBuilder(0);
  private static bool shouldRestore = false;

  public static bool ShouldRestore
  {
    get { return shouldRestore; }
    private set {}
  }

  /// <summary>
  /// The live state file; Save copies it into Saves, and Load copies a slot back over it.
  /// </summary>
  static readonly string fileName = Application.persistentDataPath + "/Memory.rom";

  /// <summary>
  /// Filled by SaveConfiguration and read back by RestoreConfiguration, so the two must be called
  /// in that order around a reset of the table.
  /// </summary>
  static Configuration config;

  /// <summary>
  /// Display data for one save slot, parsed by SaveFiles from the slot's .meta file: set and
  /// chapter from its first two comma fields, the remaining fields as active object names, and the
  /// date from the file's creation time.
  /// </summary>
  public class SaveDisplayInfo
  {
    public string set, chapter;
    public DateTime date;
    public List<string> activeObjects;

    public string ToString()
    {
      return "Set: " + set + ", Chapter: " + chapter + ", DateTime: " + date.ToString();
    }
  }

  /// <summary>
  /// Keyed by slot name without extension; SaveFiles adds or replaces entries.
  /// </summary>
  public static Dictionary<string, SaveDisplayInfo> saveInfo = new Dictionary<string, SaveDisplayInfo>();

  /// <summary>
  /// Runs on first access to Memory, so the saved state is in the table before any getter or setter
  /// runs.
  /// </summary>
  static Memory()
  {
    LoadMemory();
  }

  public struct Configuration
  {
    public float musicVolume;
    public float sfxVolume;
    public float textSpeed;
    public bool textAdvance;
    public float virtualController;
    public int launchCount;
    public float flipGUI;
    public float runInBackground;
    public string fullGameUnlock;
    public string musicUnlocks;
    public string achPersist;
    public string language;
    public string iapBuild;
    public bool changedLanguage;
  };

  /// <summary>
  /// Call before clearing the table, since afterwards the typed getters return 0, false or an empty
  /// string for these keys.
  /// </summary>
  public static void SaveConfiguration()
  {
    config.musicVolume = AudioManager.Instance.musicVolume;
    config.sfxVolume = AudioManager.Instance.sfxVolume;
    config.textSpeed = Typewriter.textSpeed;
    config.textAdvance = Typewriter.textAdvance;
    config.virtualController = Memory.GetFloat("virtualCursor");
    config.launchCount = Memory.GetInt("launch_count");
    config.flipGUI = Memory.GetFloat("flipGUI");
    config.runInBackground = Memory.GetFloat("runInBackground");
    config.fullGameUnlock = Memory.GetString("$FULL_GAME_UNLOCK");
    config.musicUnlocks = Memory.GetString("musicUnlocks");
    config.achPersist = Memory.GetString("achPersist");
    config.language = Memory.GetString("language");
    config.changedLanguage = Memory.GetBool("changedLanguage");
    config.iapBuild = Memory.GetString("$iapBuild");
  }

  /// <summary>
  /// Writes config back to the managers and the table, resets both unlock lists to empty, and then
  /// replays each saved ID through SetInt and SetString, which rebuild those lists. Example:
  /// ",music_a,music_b" is reset to empty, and SetInt("music_a", 1) and SetInt("music_b", 1) append
  /// both IDs again.
  /// </summary>
  public static void RestoreConfiguration()
  {
    AudioManager.Instance.musicVolume = config.musicVolume;
    AudioManager.Instance.sfxVolume = config.sfxVolume;
    Typewriter.textSpeed = config.textSpeed;
    Typewriter.textAdvance = config.textAdvance;
    Memory.SetInt("launch_count", config.launchCount);
    Memory.SetFloat("virtualCursor", config.virtualController);
    Memory.SetFloat("flipGUI", config.flipGUI);
    Memory.SetFloat("runInBackground", config.runInBackground);
    Memory.SetString("$FULL_GAME_UNLOCK", config.fullGameUnlock);
    Memory.SetString("musicUnlocks", string.Empty);
    Memory.SetString("language", config.language);
    Memory.SetString("achPersist", string.Empty);
    // Month and day are taken from the local date each time this runs.
    DateTime now = DateTime.Today;
    Memory.SetString("$currMonth", now.Month.ToString());
    Memory.SetString("$currDay", now.Day.ToString());
    Memory.SetString("$iapBuild", config.iapBuild);
    Memory.SetBool("changedLanguage", config.changedLanguage);
    Utils.CheckPlatform();

    // Achievement values are restored before the persistent IDs are set back to "true"; the IDs
    // SetString records begin with "$achPersist_", so each of these calls also reaches
    // CheckAchievement.
    AchievmentManager.Instance.RestoreAchievementValues();
    string[] musicUnlockIDs = config.musicUnlocks.Split(new char[]{','});
    foreach(string id in musicUnlockIDs)
    {
      SetInt(id, 1);
    }
    string[] achPersistIDs = config.achPersist.Split(new char[]{','});
    foreach(string id in achPersistIDs)
    {
      SetString(id, "true");
    }

    SetString("$makingDemoSaves", "false");

    // A demo build clears isBeta before $beta is written, so $demo "true" always comes with $beta
    // "false".
    if(SceneManager.Instance.isDemo){
      SceneManager.Instance.isBeta = false;
      SetString("$demo", "true");
    }
    else{
      SetString("$demo", "false");
    }
    if(SceneManager.Instance.isBeta){
      SetString("$beta", "true");
    }
    else{
      SetString("$beta", "false");
    }
  }

  /// <summary>
  /// Copies every entry into the snapshot and marks the state locked; a second lock before
  /// UnlockState or Restore only logs a warning and keeps the first snapshot.
  /// </summary>
  public static void LockState()
  {
    if(!shouldRestore)
    {
      restoreHashtable.Clear();
      foreach(DictionaryEntry entry in memoryHashtable)
      {
        restoreHashtable.Add(entry.Key, entry.Value);
      }

      shouldRestore = true;
    }
    else
    {
      Debug.LogWarning("Robin Says: Memory already locked! Unlock before trying to lock again!");
    }
  }

  /// <summary>
  /// Drops the lock without rolling back; Serialize goes back to writing the live table.
  /// </summary>
  public static void UnlockState()
  {
    shouldRestore = false;
  }

  /// <summary>
  /// Replaces the live table with the snapshot and unlocks, so changes made after LockState are
  /// lost, except values written with SetString's force flag.
  /// </summary>
  public static void Restore()
  {
    if(shouldRestore)
    {
      shouldRestore = false;
      memoryHashtable.Clear();
      foreach(DictionaryEntry entry in restoreHashtable)
      {
        memoryHashtable.Add(entry.Key, entry.Value);
      }
    }
    else
    {
      Debug.LogWarning("Robin Says: Memory not locked! Lock before trying to restore!");
    }
  }

	/// <summary>
	/// Decrypts the whole state file, strips the "SOBSCURED" marker that Flush appends before
	/// encrypting, and adds the entries to the current table; with no file, nothing is loaded and
	/// the callback is not invoked.
	/// </summary>
	private static void LoadMemory(Action callback = null)
	{
    StreamReader fileStream = null;
    if(File.Exists(fileName))
    {
      fileStream = new StreamReader(fileName);
  		serializedInput = Sobscure.Decrypt(new StringBuilder(fileStream.ReadToEnd()));
  		serializedInput.Replace("SOBSCURED", string.Empty);
  		Deserialize(callback);

  		fileStream.Close();
    }
	}

	public static bool HasKey(string key)
	{
		return memoryHashtable.ContainsKey(key);
	}

	private static void ClearLocals()
	{
		ClearSceneLocals();
		ClearDialogLocals();
	}

  /// <summary>
  /// Each key is recorded by prefixing ",", as in ",%door,%lamp", so the split yields an empty
  /// first element whose DeleteKey removes nothing; a key recorded twice is removed twice, which
  /// Hashtable.Remove tolerates.
  /// </summary>
  public static void ClearSceneLocals()
	{
		if(GetString(SCENE_LOCALS) != string.Empty)
		{
			string[] keys = GetString(SCENE_LOCALS).Split(',');
			foreach(string key in keys)
			{
				DeleteKey(key);
			}
			SetString(SCENE_LOCALS, string.Empty);
		}
	}

	public static void ClearDialogLocals()
	{
		if(GetString(DIALOG_LOCALS) != string.Empty)
		{
			string[] keys = GetString(DIALOG_LOCALS).Split(',');
			foreach(string key in keys)
			{
				DeleteKey(key);
			}
			SetString(DIALOG_LOCALS, string.Empty);
		}
	}

	/// <summary>
	/// Adds or replaces the value; with force while locked, the snapshot gets the same value, so it
	/// survives Restore and is what Flush writes.
	/// </summary>
	public static void SetString(string key, string value, bool force = false)
	{
    if(!memoryHashtable.ContainsKey(key))
    {
      memoryHashtable.Add(key, value);
    }
    else
    {
      memoryHashtable[key] = value;
    }

    if(force && shouldRestore)
    {
      if(!restoreHashtable.ContainsKey(key))
      {
        restoreHashtable.Add(key, value);
      }
      else
      {
        restoreHashtable[key] = value;
      }
    }

    // Each "$ach..." key is checked by the achievement manager right after its value is stored,
    // before the $achPersist_ list below is updated.
    if(key.StartsWith("$ach"))
    {
      AchievmentManager.Instance.CheckAchievement(key);
    }

		hashTableChanged = true;

		// Recording into a locals list calls SetString again, but those list keys contain neither
		// "%" nor "#", so the recursion stops after one level; a key with both symbols goes into
		// both lists.
		if(key.Contains("%"))
		{
			SetString(SCENE_LOCALS, GetString(SCENE_LOCALS) + "," + key);
		}
		if(key.Contains("#"))
		{
			SetString(DIALOG_LOCALS, GetString(DIALOG_LOCALS) + "," + key);
		}

    // Keeps "achPersist" as a comma list of $achPersist_ keys set to "true". With
    // ",$achPersist_a,$achPersist_b", setting $achPersist_a to "false" turns
    // ",$achPersist_a,$achPersist_b," into ",$achPersist_b," and then ",$achPersist_b" after
    // TrimEnd; setting $achPersist_c to "true" appends ",$achPersist_c".
    if(key.StartsWith("$achPersist_"))
    {
      if(!(GetString("achPersist") + ",").Contains("," + key + ","))
      {
        if(value == "true")
        {
          SetString("achPersist", GetString("achPersist") + "," + key);
        }
      }
      else
      {
        if(value != "true")
        {
          SetString("achPersist", (GetString("achPersist") + ",").Replace("," + key + ",", ",").TrimEnd(','));
        }
      }
    }
	}

  /// <summary>
  /// Same locals tracking as SetString, but with no force flag, snapshot update or achievement
  /// check.
  /// </summary>
  public static void SetInt(string key, int value)
  {
    if(!memoryHashtable.ContainsKey(key))
    {
      memoryHashtable.Add(key, value);
    }
    else
    {
      memoryHashtable[key] = value;
    }
    hashTableChanged = true;

    if(key.Contains("%"))
    {
      SetString(SCENE_LOCALS, GetString(SCENE_LOCALS) + "," + key);
    }
    if(key.Contains("#"))
    {
      SetString(DIALOG_LOCALS, GetString(DIALOG_LOCALS) + "," + key);
    }

    // A music_ key is appended on any value, including 0, and SetInt only adds to musicUnlocks,
    // never removing from it.
    if(key.StartsWith("music_"))
    {
      if(!(GetString("musicUnlocks") + ",").Contains("," + key + ","))
      {
        SetString("musicUnlocks", GetString("musicUnlocks") + "," + key);
      }
    }
  }

  /// <summary>
  /// SetFloat and SetBool only store the value and mark the table changed; keys with "%" or "#" set
  /// through them are not recorded as locals.
  /// </summary>
  public static void SetFloat(string key, float value)
  {
    if(!memoryHashtable.ContainsKey(key))
    {
      memoryHashtable.Add(key, value);
    }
    else
    {
      memoryHashtable[key] = value;
    }
    hashTableChanged = true;
  }

  public static void SetBool(string key, bool value)
  {
    if(!memoryHashtable.ContainsKey(key))
    {
      memoryHashtable.Add(key, value);
    }
    else
    {
      memoryHashtable[key] = value;
    }
    hashTableChanged = true;
  }

	/// <summary>
	/// Works for a value of any stored type through ToString; a missing key gives an empty string
	/// and is not added.
	/// </summary>
	public static string GetString(string key)
	{
		if (memoryHashtable.ContainsKey(key))
			return memoryHashtable[key].ToString();
		return string.Empty;
	}

  /// <summary>
  /// Unlike the one-argument overloads, a missing key is stored with the default and marks the
  /// table changed, so the next Flush persists the default.
  /// </summary>
  public static string GetString(string key, string defaultValue)
  {
    if (memoryHashtable.ContainsKey(key))
      return memoryHashtable[key].ToString();
    memoryHashtable.Add(key, defaultValue);
    hashTableChanged = true;
    return defaultValue;
  }

  /// <summary>
  /// The stored object must be a boxed int, as GetFloat and GetBool need a float or bool; unboxing
  /// any other type stored under the key throws InvalidCastException.
  /// </summary>
  public static int GetInt(string key)
  {
    if (memoryHashtable.ContainsKey(key))
      return (int)memoryHashtable[key];
    return 0;
  }

  public static int GetInt(string key, int defaultValue)
  {
    if (memoryHashtable.ContainsKey(key))
      return (int)memoryHashtable[key];
    memoryHashtable.Add(key, defaultValue);
    hashTableChanged = true;
    return defaultValue;
  }

  public static float GetFloat(string key)
  {
    if (memoryHashtable.ContainsKey(key))
      return (float)memoryHashtable[key];
    return 0f;
  }

  public static float GetFloat(string key, float defaultValue)
  {
    if (memoryHashtable.ContainsKey(key))
      return (float)memoryHashtable[key];
    memoryHashtable.Add(key, defaultValue);
    hashTableChanged = true;
    return defaultValue;
  }

  public static bool GetBool(string key)
  {
    if (memoryHashtable.ContainsKey(key))
      return (bool)memoryHashtable[key];
    return false;
  }

  public static bool GetBool(string key, bool defaultValue)
  {
    if (memoryHashtable.ContainsKey(key))
      return (bool)memoryHashtable[key];
    memoryHashtable.Add(key, defaultValue);
    hashTableChanged = true;
    return defaultValue;
  }

	/// <summary>
	/// Removes only the live entry, without marking the table changed or touching the snapshot.
	/// </summary>
	public static void DeleteKey(string key)
	{
		memoryHashtable.Remove(key);
	}

	public static void DeleteAll()
	{
		memoryHashtable.Clear();
	}

	/// <summary>
	/// When $exSaveOnFlush is "true", a flush that does not come from Save is handed to
	/// SceneManager.SaveGame("EX_Memory") and nothing is written; Save passes fromSave true to
	/// reach the write below.
	/// </summary>
	public static void Flush(bool force = false, bool fromSave = false)
	{
    if(GetString("$exSaveOnFlush") == "true" && !fromSave)
    {
      SceneManager.Instance.SaveGame("EX_Memory");
      return;
    }

		// The file is recreated from scratch on each write, and LoadMemory relies on the appended
		// marker being removable after Decrypt.
		if(hashTableChanged || force)
		{
			Serialize();
			StreamWriter fileStream = File.CreateText(fileName);
			if (fileStream == null) {
				Debug.LogWarning("PlayerPrefs::Flush() opening file for writing failed: " + fileName);
			}

      serializedOutput.Append("SOBSCURED");
			fileStream.Write(Sobscure.Encrypt(serializedOutput));
			fileStream.Close();
      serializedOutput = new StringBuilder(0);
		}
	}

	/// <summary>
	/// Example: entries name="A:B" and hp=5 give "name : A\:B : System.String ; hp : 5 :
	/// System.Int32", in Hashtable order; the type names from GetType are the ones GetTypeValue
	/// matches.
	/// </summary>
	private static void Serialize()
	{
    IDictionaryEnumerator hashTableEnum;
    if(shouldRestore)
      hashTableEnum = restoreHashtable.GetEnumerator();
    else
      hashTableEnum = memoryHashtable.GetEnumerator();

    StringBuilder outputString = new StringBuilder();

		while (hashTableEnum.MoveNext())
		{
			// A separator precedes each entry after the first; an entry with an empty key or null
			// value adds nothing more, and the resulting empty segment has fewer than three
			// fields, so Deserialize skips it.
			if(outputString.Length != 0)
				outputString.Append(" " + PARAMETERS_SEPERATOR + " ");

			if(hashTableEnum.Key.ToString() != string.Empty && hashTableEnum.Value != null)
				outputString.Append(EscapeNonSeperators(hashTableEnum.Key.ToString()) + " " + KEY_VALUE_SEPERATOR + " " + EscapeNonSeperators(hashTableEnum.Value.ToString()) + " " + KEY_VALUE_SEPERATOR + " " + hashTableEnum.Value.GetType());
		}

		serializedOutput = outputString;
	}

	/// <summary>
	/// Splits on " ; " and then " : ", so each entry needs a key, a value and a type name; shorter
	/// entries are skipped, and extra fields only log a warning. Hashtable.Add throws on a key
	/// already present, which is why Load and ClearSaves clear the table before loading.
	/// </summary>
	private static void Deserialize(Action callback = null)
	{
		string[] parametersSplitArray = serializedInput.ToString().Split(new string[] { (" " + PARAMETERS_SEPERATOR + " ") }, StringSplitOptions.None);
		foreach(string parameterContent in parametersSplitArray)
		{
			string[] parameters = parameterContent.Split(new string[] { (" " + KEY_VALUE_SEPERATOR + " ") }, StringSplitOptions.None);

			if(parameters.Length < 3)
				continue;
			memoryHashtable.Add(DeEscapeNonSeperators(parameters[0]), GetTypeValue(parameters[2], DeEscapeNonSeperators(parameters[1])));

			if(parameters.Length > 3)
				Debug.LogWarning("PlayerPrefs::Deserialize() parameterContent has " + parameters.Length + " elements");
		}

    // A PlayerPrefs "UNLOCK" value of "true" sets $FULL_GAME_UNLOCK after every load, whatever the
    // file held.
    if(PlayerPrefs.GetString("UNLOCK") == "true")
    {
      SetString("$FULL_GAME_UNLOCK", "true");
    }
    if(callback != null)
      callback();
	}

	/// <summary>
	/// Example: "a:b;c" becomes "a\:b\;c", which contains no " : " or " ; " to be split on.
	/// </summary>
	private static string EscapeNonSeperators(string inputToEscape)
	{
		inputToEscape = inputToEscape.Replace(KEY_VALUE_SEPERATOR, "\\" + KEY_VALUE_SEPERATOR);
		inputToEscape = inputToEscape.Replace(PARAMETERS_SEPERATOR, "\\" + PARAMETERS_SEPERATOR);
		return inputToEscape;
	}

	private static string DeEscapeNonSeperators(string inputToDeEscape)
	{
		inputToDeEscape = inputToDeEscape.Replace("\\" + KEY_VALUE_SEPERATOR, KEY_VALUE_SEPERATOR);
		inputToDeEscape = inputToDeEscape.Replace("\\" + PARAMETERS_SEPERATOR, PARAMETERS_SEPERATOR);
		return inputToDeEscape;
	}

  /// <summary>
  /// An unrecognized type name logs an error and yields null, which Deserialize still stores under
  /// the key.
  /// </summary>
  public static object GetTypeValue(string typeName, string value)
  {
    if(typeName == "System.String")
    {
      return value;
    }
    else if (typeName == "System.Int32")
    {
      return Convert.ToInt32(value);
    }
    else if (typeName == "System.Boolean")
    {
      return Convert.ToBoolean(value);
    }
    else if (typeName == "System.Single")
    {
      return Convert.ToSingle(value);
    }
    else
    {
      Debug.LogError("Unsupported type: " + typeName);
    }
    return null;
  }

	/// <summary>
	/// Returns slot names, newest first by last write time; a file counts as a slot when its name
	/// contains ".rom" and no "_", so "slot1.rom" yields "slot1" while "slot_1.rom" is left out.
	/// The .meta files are parsed into saveInfo along the way, and numSaveGames is set to the
	/// number of slots returned.
	/// </summary>
	public static string[] SaveFiles()
	{
    if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
    {
      return new string[0];
    }

    DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath + "/Saves");
    FileInfo[] info = dir.GetFiles().OrderByDescending(x => x.LastWriteTime).ToArray();
    List<string> fileList = new List<string>();
    for (int i = 0; i < info.Length; i++)
    {
      string name = info[i].Name;
      if (name.Contains(".rom") && !name.Contains("_"))
      {
        name = name.Replace(".rom", string.Empty);
        fileList.Add(name);
      }
      else if(name.Contains(".meta") && File.Exists(info[i].FullName))
      {
        StreamReader fileStream = new StreamReader(info[i].FullName);
        // The text is what Save writes: currentSet, $chapter, then any active object names, all
        // comma-separated; empty object names are dropped.
        string[] meta = Sobscure.Decrypt(new StringBuilder(fileStream.ReadToEnd())).ToString().Split(',');
        name = name.Replace(".meta", string.Empty);
        SaveDisplayInfo displayInfo = new SaveDisplayInfo();
        displayInfo.date = info[i].CreationTime;
        displayInfo.set = meta[0];
        displayInfo.chapter = meta[1];
        if(meta.Length > 2)
        {
          displayInfo.activeObjects = new List<string>();
          for(int j = 2; j < meta.Length; j++)
          {
            if(meta[j] != string.Empty)
              displayInfo.activeObjects.Add(meta[j]);
          }
        }

        if(saveInfo.ContainsKey(name))
        {
          saveInfo[name] = displayInfo;
        }
        else
        {
          saveInfo.Add(name, displayInfo);
        }
        fileStream.Close();
      }
    }

    SetInt("numSaveGames", fileList.Count());
    return fileList.ToArray();
	}

  /// <summary>
  /// Counts every file whose name contains ".rom", including names with "_" that SaveFiles leaves
  /// out, and stores the count in numSaveGames.
  /// </summary>
  public static int UpdateSaveLength()
  {
    if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
    {
      SetInt("numSaveGames", 0);
      return 0;
    }

    DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath + "/Saves");
    FileInfo[] info = dir.GetFiles().OrderByDescending(x => x.CreationTime).ToArray();
    int length = 0;
    for (int i = 0; i < info.Length; i++)
    {
      string name = info[i].Name;
      if (name.Contains(".rom"))
      {
        name = name.Replace(".rom", string.Empty);
        length++;
      }
    }

    SetInt("numSaveGames", length);
    return length;
  }

  public static bool HasSave(string saveFileString)
  {
    string path = Application.persistentDataPath + "/Saves/" + saveFileString + ".rom";
    return File.Exists(path); 
  }

	/// <summary>
	/// As an iterator, this does nothing until the caller starts enumerating it, and all the work
	/// finishes on the first MoveNext. The state file is flushed directly, copied to
	/// Saves/&lt;name&gt;.rom, and Saves/&lt;name&gt;.meta gets the set, the chapter and the active
	/// objects.
	/// </summary>
	public static IEnumerator Save(string saveFileString)
	{
    Flush(false, true);
    if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
    {
      Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
    }
    string filePath = Application.persistentDataPath + "/Saves/" + saveFileString + ".rom";
    // File.Copy without overwrite throws if the target exists, so an older slot file is deleted
    // first.
    if(File.Exists(filePath))
    {
      File.Delete(filePath);
    }
		File.Copy(fileName, filePath);
    filePath = Application.persistentDataPath + "/Saves/" + saveFileString + ".meta";
    if(File.Exists(filePath))
    {
      File.Delete(filePath);
    }

    string sceneObjs = SceneManager.Instance.GetActiveObjectString();
    // Example: set "forest", chapter "2" and an object string "key,lamp" give "forest,2,key,lamp";
    // with no objects, the text is "forest,2".
    StringBuilder sobscureString = new StringBuilder(GetString("currentSet") + "," + GetString("$chapter") + ((sceneObjs == string.Empty) ? string.Empty : ("," + sceneObjs)));
    File.WriteAllText(filePath, Sobscure.Encrypt(sobscureString).ToString());
    yield break;
	}

	/// <summary>
	/// Replaces the state file with the slot's .rom and reloads it into an emptied table, with the
	/// callback run after Deserialize; if the slot file does not exist, nothing changes and the
	/// callback is not invoked.
	/// </summary>
	public static void Load(string saveFileString, Action callback = null)
	{
    string path = Application.persistentDataPath + "/Saves/" + saveFileString + ".rom";
    if(File.Exists(path))
    {
      memoryHashtable.Clear();
      File.Delete(fileName);
      File.Copy(path, fileName);
      LoadMemory(callback);
    }
    else
    {
      path = Application.persistentDataPath + "/Saves/" + saveFileString + ".rom";
      if(File.Exists(path))
      {
        memoryHashtable.Clear();
        File.Delete(fileName);
        File.Copy(path, fileName);
        LoadMemory(callback);
      }
    }
	}

  /// <summary>
  /// Writes each TextAsset under Resources/BakedSaves into Saves as-is, replacing files of the same
  /// name; names ending in ".meta" keep that name, and all others get ".rom", so assets "intro" and
  /// "intro.meta" form one slot.
  /// </summary>
  public static void CopyBakedSavesToPersistentPath()
  {
    TextAsset[] bakedSaves = Resources.LoadAll<TextAsset>("BakedSaves");

    if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
    {
      Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
    }
    foreach(TextAsset text in bakedSaves)
    {
      string path = Application.persistentDataPath + "/Saves/" + text.name;
      if(!text.name.EndsWith(".meta"))
        path += ".rom";
      if(File.Exists(path))
      {
        File.Delete(path);
      }
      File.WriteAllText(path, text.text);
    }
  }


  /// <summary>
  /// Deletes the .rom and .meta of every slot SaveFiles returns, then the state file; the reload
  /// then finds no file, so the table stays empty. Slots with "_" in their names are not returned
  /// by SaveFiles and are kept.
  /// </summary>
  public static void ClearSaves()
  {
    string[] names = SaveFiles();
    foreach(string str in names)
    {
      Delete(str);
    }
    if(File.Exists(fileName))
    {
      File.Delete(fileName);
      Memory.memoryHashtable.Clear();
      LoadMemory();
    }
  }

  /// <summary>
  /// Empties only the live table; the state file is untouched until a later Flush writes.
  /// </summary>
  public static void ClearProgress()
  {
    DeleteAll();
  }

  /// <summary>
  /// Deletes only the state file; the live table keeps its values, and a later Flush can write them
  /// again.
  /// </summary>
  public static void ClearMemory()
  {
    if(File.Exists(fileName))
    {
      File.Delete(fileName);
    }
  }

  /// <summary>
  /// Removes the slot's .rom and .meta files where present; a missing one is skipped.
  /// </summary>
  public static void Delete(string saveFileString)
  {
    string path = Application.persistentDataPath + "/Saves/" + saveFileString + ".rom";
    if(File.Exists(path))
    {
      File.Delete(path);
    }
    path = Application.persistentDataPath + "/Saves/" + saveFileString + ".meta";
    if(File.Exists(path))
    {
      File.Delete(path);
    }
  }
}
