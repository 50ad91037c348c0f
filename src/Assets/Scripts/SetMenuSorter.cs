using UnityEngine;
using System.Collections.Generic;

//Left to right (then top to bottom), so the end items sit beside a side menu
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
