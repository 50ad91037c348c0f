using UnityEngine;
using System.Reflection;

public class MenuObject : MonoBehaviour {
    public GameObject target;
    public string function;
    public string message;
    public bool publicFunction;

    /// <summary>
    /// A null message calls with no arguments, and publicFunction chooses public or non-public
    /// instance lookup.
    /// </summary>
    public void OnSelection()
    {
        //invoke acticity on target object, activiy is just the string name of the method
        Utils.InvokeToTarget(function, target,  (message != null) ? new object[] { message } : null, (publicFunction) ? BindingFlags.Public | BindingFlags.Instance : BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
