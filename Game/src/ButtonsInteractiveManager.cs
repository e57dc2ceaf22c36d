/*
 * Keeps a static list of groups keyed by id and exposes it as groupCopy on the instance set in
 * Awake. SetInteractiveBehaviour disables a group's interactable members, and BlockInteractive
 * re-enables exactly those after a delay. Per-member and per-group hasController flags tie the two
 * passes together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ButtonsInteractiveManager : MonoBehaviour {

	static ButtonsInteractiveManager instance;

	/// <summary>
	/// Static, so registrations outlive any single manager instance; AddContent and RemoveContent
	/// still dereference Instace, which Awake sets.
	/// </summary>
	static List<ButtonsInteractiveGroup> groups = new List<ButtonsInteractiveGroup>();

	public List<ButtonsInteractiveGroup> groupCopy = new List<ButtonsInteractiveGroup>();

	public static ButtonsInteractiveManager Instace{
		get{ return instance; }
	}

	void Awake(){
		instance = this;
	}

	public void SetInteractiveBehaviour(ButtonsInteractiveContent b){
		// An id of -1 marks that no registered group matched b.group.
		ButtonsInteractiveGroup actualGroup = new ButtonsInteractiveGroup(){id = -1};

		foreach (var auxGroup in groups) {
			if (auxGroup.id == b.group) {
				actualGroup = auxGroup;
				break;
			}
		}


		// A group that is already locked ignores further clicks until its timer ends, so its
		// timers do not overlap.
		if (actualGroup.id == -1 || actualGroup.hasController) {
			return;
		}

		actualGroup.hasController = true;

		foreach (var auxButton in actualGroup.contents) {
			// Only members that were interactable get flagged, so members disabled elsewhere stay
			// disabled when the lock lifts.
			if (auxButton.content.interactable) {
				auxButton.hasController = true;
				auxButton.content.interactable = false;
			}
		}

		GameManager.Instance.StartCoroutine (BlockInteractive (actualGroup, b.timer));
	}

	public IEnumerator BlockInteractive(ButtonsInteractiveGroup g, float timer){
		yield return new WaitForSeconds (timer);

		foreach (var auxButton in g.contents) {
			if (auxButton.hasController) {
				auxButton.hasController = false;
				auxButton.content.interactable = true;
			}
		}

		g.hasController = false;
	}

	public static void AddContent(ButtonsInteractiveContent b){
		bool foundGroup = false;

		foreach (var group in groups) {
			if (group.id == b.group) {
				group.AddContent (b);
				foundGroup = true;
				break;
			}
		}

		if (!foundGroup) {
			var newGroup = new ButtonsInteractiveGroup (){ id = b.group, contents = new List<ButtonsInteractiveContent> () {b} };

			if (groups == null) {
				groups = new List<ButtonsInteractiveGroup>();
			}

			groups.Add (newGroup);
		}

		// Assigns the same list object, not a copy, so groupCopy also reflects later changes.
		Instace.groupCopy = groups;
	}
	public static void RemoveContent(ButtonsInteractiveContent b){

		foreach (var group in groups) {
			if (group.id == b.group) {
				group.RemoveContent (b);

				break;
			}
		}

		Instace.groupCopy = groups;
	}
}

[Serializable]
public class ButtonsInteractiveGroup{
	public int id;
	public bool hasController;
	public List<ButtonsInteractiveContent> contents;

	public void AddContent(ButtonsInteractiveContent c){

		// A member that joins a locked group is flagged too, so BlockInteractive makes it
		// interactable when the lock ends.
		c.hasController = this.hasController;

		if (contents == null)
			contents = new List<ButtonsInteractiveContent> ();

		contents.Add (c);
	}
	public void RemoveContent(ButtonsInteractiveContent c){
		if (contents.Contains (c)) {
			contents.Remove (c);
		}
	}
}
