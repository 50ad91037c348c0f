using UnityEngine;
using System.Collections.Generic;

//The drinks of data/drinks (id, tab, name), offered as choices of the passage being typed
public class DrinkManager : Manager {
	private static DrinkManager instance;

	private List<string> drinkIDs;
	private List<string> drinkNames;

	public static DrinkManager Instance { get { return GetInstance (ref instance); } private set { } }

	protected override void Init() {
		Reload ();
	}

	public void Reload() {
		drinkIDs = new List<string> ();
		drinkNames = new List<string> ();

		TextAsset asset = Resources.Load ("Dialogs/" + Memory.GetString ("language") + "/data/drinks") as TextAsset;
		foreach (string line in asset.text.Split ('\n')) {
			string[] split = line.TrimEnd ('\r').Split ('\t');
			if (split [0].Trim () == string.Empty)
				continue;
			drinkIDs.Add (split [0].Trim ());
			drinkNames.Add (split.Length > 1 ? split [1].Trim () : split [0].Trim ());
		}
	}

	// Every drink, each going on to node.
	public void BuildDrinkMenu(string node) {
		for (int i = 0; i < drinkIDs.Count; i++) {
			AddDrinkChoice (i, node);
		}
	}

	// The next count drinks of the list, going round; the next call offers the ones after them.
	public void CycleDrinkMenu(string node, int count) {
		int start = 0;
		int.TryParse (Memory.GetString ("$drink_cycle"), out start);
		for (int i = 0; i < count && i < drinkIDs.Count; i++) {
			AddDrinkChoice ((start + i) % drinkIDs.Count, node);
		}
		Memory.SetString ("$drink_cycle", ((start + count) % drinkIDs.Count).ToString ());
	}

	private void AddDrinkChoice(int index, string node) {
		DialogManager.getInstance ().AddChoice (drinkNames [index] + "<setDrink=" + index + ">", node);
	}

	// The current drink: its id (what <drinkDrink> counts) and its name.
	public void SetDrink(int index) {
		Memory.SetString ("$drink_name", drinkIDs [index]);
		Memory.SetString ("$drink_display", drinkNames [index]);
	}

	// One more drink drunk.
	public void AddDrink() {
		int count = 0;
		int.TryParse (Memory.GetString ("$ach_drinks"), out count);
		Memory.SetString ("$ach_drinks", (count + 1).ToString ());
	}
}
