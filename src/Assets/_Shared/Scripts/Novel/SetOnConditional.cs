/*
 * Decides whether every configured condition holds against values read from Memory. Each item
 * compares a stored variable with its value, which is itself looked up when it begins with "$".
 * The component ANDs the items, and Check returns that result and can be overridden by subclasses.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetOnConditional : MonoBehaviour
{
  public ConditionalItem[] Conditionals;

  [System.Serializable]
  public class ConditionalItem
  {
    public enum Evaluator { EQ, NEQ, LT, LTE, GT, GTE };
    public string variable;
    public Evaluator eval;
    public string value;
    public bool EvaluatesTo()
    {
      string value = this.value;
      if(value.StartsWith("$"))
      {
        value = Memory.GetString(value);
      }

      // Text that fails to parse leaves its side at 0, so "abc" LT "5" is true.
      double varVal, val;
      double.TryParse(Memory.GetString(variable), out varVal);
      double.TryParse(value, out val);
      switch(eval)
      {
      // EQ and NEQ compare raw strings rather than numbers, so "1" and "1.0" count as unequal.
      case Evaluator.EQ:
        return value.Equals(Memory.GetString(variable));
      case Evaluator.NEQ:
        return(!value.Equals(Memory.GetString(variable)));
      case Evaluator.LT:
        return(varVal < val);
      case Evaluator.LTE:
        return(varVal <= val);
      case Evaluator.GT:
        return(varVal > val);
      case Evaluator.GTE:
        return(varVal >= val);
      default:
        return false;
      }
    }
  }

  public bool EvaluatesTo()
  {
    foreach(ConditionalItem item in Conditionals)
    {
      if(!item.EvaluatesTo())
      {
        return false;
      }
    }
    // An empty Conditionals array also returns true.
    return true;
  }

  public virtual bool Check()
  {
    return EvaluatesTo();
  }
}
