/*
 * Spins the object each frame by speed degrees per second around its local axes, and can reset it
 * to a fixed world rotation each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateFromParent : MonoBehaviour {

	public bool fixedStart;
	public Vector3 startRotation;
	public Vector3 speed;

	void OnEnable(){

		if (fixedStart) {
			transform.rotation = Quaternion.Euler(startRotation);
		}
	}

	// Update is called once per frame
	void Update () {
		transform.Rotate (speed * Time.deltaTime);
	}
}
