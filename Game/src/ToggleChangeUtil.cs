/*
 * Splits a toggle's bool into two inspector events, invoking ChangeOn for true and ChangeOff for
 * false. ToggleChangeEvent is a serializable parameterless UnityEvent, so both events appear in
 * the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[ExecuteInEditMode]
public class ToggleChangeUtil : MonoBehaviour {

	public ToggleChangeEvent ChangeOn = new ToggleChangeEvent();
	public ToggleChangeEvent ChangeOff = new ToggleChangeEvent();

	public void ToggleChange(bool change){
		if (change) {
			ChangeOn.Invoke ();
		} else {
			ChangeOff.Invoke ();
		}
	}
}

[System.Serializable]
public class ToggleChangeEvent : UnityEvent{
	
}
