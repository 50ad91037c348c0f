using UnityEngine;

/// <summary>
/// Start and Update are empty, so attaching this component changes nothing.
/// </summary>
public class MaintenanceHub : MonoBehaviour {


	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}
}
