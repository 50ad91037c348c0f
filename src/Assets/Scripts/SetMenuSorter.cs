using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Orders set menu items from left to right (top to bottom where they line up), so the first and the last items
/// are the ones beside a side menu on the left or on the right
/// </summary>
public class SetMenuSorter : IComparer<SetMenu.SetMenuItem> {
	public int Compare(SetMenu.SetMenuItem a, SetMenu.SetMenuItem b) {
		Vector3 posA = a.item.transform.position;
		Vector3 posB = b.item.transform.position;

		if(posA.x != posB.x){
			return posA.x.CompareTo(posB.x);
		}
		if(posA.y != posB.y){
			return posB.y.CompareTo(posA.y);
		}
		return posA.z.CompareTo(posB.z);
	}
}
