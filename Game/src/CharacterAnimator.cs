/*
 * Wraps an Animator so that triggers are set only for animations that its controller actually has.
 * SetCharacterAnimator, called from Start, stores the controller's clip names in lower case.
 * CallAnimatorTrigger checks the name against that list and records the last trigger it set.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimator : MonoBehaviour {

	public Animator anim;
	public AnimRegister RegisterAction;

	List<string> animationsNames = new List<string> ();

	public string lastAnim = string.Empty;

	// Use this for initialization
	void Start () {
		SetCharacterAnimator ();
		lastAnim = "Idle";
	}

	public void SetCharacterAnimator() {
		animationsNames = new List<string> ();
		RuntimeAnimatorController controller = anim.runtimeAnimatorController;

		foreach (AnimationClip clip in controller.animationClips) {
			animationsNames.Add(clip.name.ToLower());
		}
    }

	public bool CallAnimatorTrigger(string name) {

		if (name == string.Empty || !anim.gameObject.activeInHierarchy)
			return false;		
		
		RuntimeAnimatorController controller = anim.runtimeAnimatorController;

		bool hasAnim = HasAnimation (name);

		if (hasAnim) {
			if (!anim.gameObject.activeInHierarchy)
				return true;

			anim.SetTrigger (name);

			lastAnim = name;

			return true;
		}

		return false;
	}

	public void SetAnimFloat(string name, float valor) {
		if (!anim.gameObject.activeInHierarchy)
			return;

		anim.SetFloat (name, valor);
	}

	/// <summary>
	/// The match ignores case and accepts a part of a name, so "attack" also matches a clip named
	/// "Attack_02".
	/// </summary>
	bool HasAnimation(string name) {
		name = name.ToLower ();
		foreach (string animName in animationsNames) {
			if (animName.Contains(name))
				return true;
		}
		return false;
	}

	// Helpers
	public void RegisterAttack(int action) {
		// Action 1 resets lastAnim to Idle before the registered handler is called.
		if (action == 1)
			lastAnim = "Idle";

		if (RegisterAction != null)
			RegisterAction.Invoke (action);
    }
	
}
