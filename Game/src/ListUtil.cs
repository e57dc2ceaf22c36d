/*
 * Generic list helpers built on Unity's random generator. Add mutates the list passed in,
 * GetRandomContent removes an item only when asked, and the others return new lists.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ListUtil {

	public static T GetRandomContent<T>(ref List<T> l, bool remove = false){
		if (l == null || l.Count == 0) {
			return default(T);
		}

		// The index falls in 0 to Count - 1; a null or empty list has already returned default(T).
		int i = Random.Range (0, l.Count);

		T content = l[i];

		if (remove) {
			l.RemoveAt (i);
		}

		return content;
	}

	public static List<T> Shuffle<T>(List<T> l){
		// Works on a copy, so the input keeps its order. Each step moves a random remaining item
		// to the output, so [a,b,c] might give [c,a,b].
		List<T> tempList = new List<T>(l);
		List<T> shuffle = new List<T>();

		int i = 0;

		while (tempList.Count > 0) {
			i = tempList.Count > 1? Random.Range(0, tempList.Count) : 0;
			shuffle.Add (tempList [i]);
			tempList.RemoveAt (i);
		}
		return shuffle;
	}

	public static List<T> Plus<T>(List<List<T>> lists){
		if (lists == null) {
			return null;
		}

		List<T> answer = new List<T> ();

		foreach (var list in lists) {
			// Null inner lists are skipped, while a null outer list returns null instead of an
			// empty list.
			if (list == null) {
				continue;
			}

			foreach (T c in list) {
				answer.Add (c);
			}
		}

		return answer;
	}

	public static void Add<T>(ref List<T> list, T content, bool canRepeted = false){
		if (canRepeted) {
			list.Add (content);
		} else {
			if (!list.Contains (content)) {
				list.Add (content);
			}
		}
	}

	public static List<T> Clone<T>(List<T> toClone){
		List<T> l = new List<T> ();

		foreach (T content in toClone) {
			l.Add (content);
		}

		return l;
	}
}
