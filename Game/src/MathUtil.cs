/*
 * Math helpers: angle wrapping, index orderings of a list, and the factorial. GetCombination first
 * builds every index sequence as long as the list, then can drop those that repeat an index, and
 * finally turns the indices into elements.
 */
using System.Collections.Generic;
using UnityEngine;

public class MathUtil {

	/// <summary>
	/// Steps by 360 until the angle lies in 0..360 inclusive: -30 gives 330, 725 gives 5, and 360
	/// stays 360.
	/// </summary>
	public static float NormalizedAngle(float angle){
		while(angle < 0 || angle > 360){
			if (angle < 0) {
				angle += 360;
			} else {
				angle -= 360;
			}
		}

		return angle;
	}

	/// <summary>
	/// With filter, the result is every ordering of the keys: 3 keys make 27 sequences, and 6 of
	/// them are kept. An empty list gives an empty result.
	/// </summary>
	public static List<List<T>> GetCombination<T>(List<T> keys, bool filter = true){

		List<List<int>> combinations = new List<List<int>>();

		GetCombinationIndex (keys.Count, ref combinations, new List<int>());

		if (filter) {
			FilterCombination (ref combinations);
		}

		return CompileCombination (combinations, keys);
	}

	static void GetCombinationIndex(int keysCount, ref List<List<int>> combinations, List<int> current, int countIndex = 0){

		// Once the sequence has keysCount indices it is complete. With 0 keys the empty sequence
		// is added at once, and CompileCombination skips it.
		if (countIndex > keysCount-1) {
			combinations.Add (current);
		} else {
			for (int i = 0; i < keysCount; i++)
				GetCombinationIndex(keysCount, ref combinations, new List<int>(current){i}, countIndex+1);
		}
	}

	static List<List<T>> CompileCombination<T>(List<List<int>> index, List<T> keys){
		List<List<T>> returnList = new List<List<T>>();

		foreach (List<int> ints in index) {

			if (ints.Count == 0)
				continue;

			List<T> aux = new List<T>();

			foreach (int b in ints) {
				aux.Add (keys [b]);
			}

			returnList.Add (aux);
		}

		return returnList;
	}

	/// <summary>
	/// Walks the list backwards so that RemoveAt does not shift entries that have not been checked
	/// yet.
	/// </summary>
	static void FilterCombination(ref List<List<int>> list){

		for (int i = list.Count - 1; i >= 0; i--) {
			bool canAdd = true;

			List<int> temp = new List<int> ();

			foreach (int b in list[i]) {
				if (temp.Contains (b)) {
					canAdd = false;
					break;
				}

				temp.Add(b);
			}

			if(!canAdd)
				list.RemoveAt (i);

		}
	}

	/// <summary>
	/// Gives the factorial for v of 1 or more. For 4: 4*3 is 12, then *2 is 24, and the loop stops
	/// at 1. A v of 0 gives 0.
	/// </summary>
	public static int GetPermut(int v){
		int n = v;

		v--;

		while (v > 1) {

			n *= v;

			v--;
		}

		return n;
	}
}
