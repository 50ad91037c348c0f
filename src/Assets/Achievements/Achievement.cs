/*
 * Mirrors one condition variable's Memory entries in an achievement component: SetValues copies
 * the variable and its "_stats" and "_achieved" companion keys into three strings, and
 * RestoreValues writes them back, so a caller can carry achievement progress across a wipe or
 * reload of Memory.
 */
using UnityEngine;
using UnityEngine.UI;

public class Achievement : MonoBehaviour {

  public SetOnConditional.ConditionalItem condition;

  string identifier;

  public string Stats {
    get { return stats; }
    set { stats = value; }
  }
  string stats;
  public string Achieved {
    get { return achieved; }
    set { achieved = value; }
  }
  string achieved;
  public string LastValue {
    get { return lastValue; }
    set { lastValue = value; }
  }
  string lastValue;
  public bool updateStats, trackingOnly;

  /// <summary>
  /// Only the exact string "true" counts; an absent key was read as an empty string and gives
  /// false.
  /// </summary>
  public bool Unlocked()
  {
    return (achieved == "true");
  }

  public void SetValues()
  {
    lastValue = Memory.GetString(condition.variable);
    stats = Memory.GetString(condition.variable + "_stats");
    achieved = Memory.GetString(condition.variable + "_achieved");
  }

  public void RestoreValues()
  {
    Memory.SetString(condition.variable, lastValue);
    Memory.SetString(condition.variable + "_stats", stats);
    Memory.SetString(condition.variable + "_achieved", achieved);
  }

  public string Identifier {
    get{ return identifier; }
    set{ identifier = value; }
  }
}
