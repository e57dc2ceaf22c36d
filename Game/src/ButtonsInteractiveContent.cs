/*
 * Registers its Selectable with the static group registry on Awake and removes it on OnDestroy. A
 * Button click, or a Toggle switching on, asks the manager to lock every currently interactable
 * member of the same group for this component's timer seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Selectable))]
public class ButtonsInteractiveContent : MonoBehaviour {

	[Header("Configuration")]
	public int group;
	public float timer;

	[HideInInspector]
	public bool hasController;
	[HideInInspector]
	public Selectable content;

	// Use this for initialization
	void Awake () {
		RegisterContent ();
	}

	void OnDestroy(){
		UnregisterContent();
	}

	void RegisterContent(){
		content = GetComponent<Selectable> ();

		// A Button takes precedence, and a Toggle is hooked only when no Button is present; the
		// selectable is registered for locking either way.
		if (GetComponent<Button> ()) {

			Button button = GetComponent<Button> ();

			UnityAction call = delegate {
				ClickRegister();
			};

			button.onClick.AddListener (call);
		} else if (GetComponent<Toggle> ()) {

			Toggle toggle = GetComponent<Toggle> ();

			UnityAction<bool> call = delegate(bool state) {
				ToggleRegister(state);
			};

			toggle.onValueChanged.AddListener (call);

		}

		ButtonsInteractiveManager.AddContent (this);
	}
	void UnregisterContent(){
		ButtonsInteractiveManager.RemoveContent (this);
	}

	void  ClickRegister(){
		
		ButtonsInteractiveManager.Instace.SetInteractiveBehaviour (this);
	}

	/// <summary>
	/// Switching a toggle off never locks the group.
	/// </summary>
	void ToggleRegister(bool state){
		if (state) {
			ClickRegister ();
		}
	}
}
