/*
 * Extension returning true when two lists have equal length and element-by-element Equals in
 * order; two empty lists match.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Obmero_ClassExtension {

	public static bool IsSequenceEqual<T>(this List<T> baseList, List<T> anotherList) {
		if (baseList.Count != anotherList.Count)
			return false;
		
		bool isSame = true;
		int  index = 0;
		while ((isSame == true) && (index < baseList.Count)) {
			isSame = baseList[index].Equals(anotherList[index]);
			index++;
		}
		return isSame;
	}
}
