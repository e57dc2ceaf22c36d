/*
 * Limits UI raycast hits to the shape of the attached 2D collider instead of the whole rectangle.
 * The screen point is projected onto the rect's plane and is accepted only if the projection
 * succeeds and the collider contains the point.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform), typeof(Collider2D))]
public class Collider2DGUIMask : MonoBehaviour, ICanvasRaycastFilter {

	Collider2D myCollider;
	RectTransform rectTransform;

	// Use this for initialization
	void Awake () {
		myCollider = GetComponent<Collider2D> ();
		rectTransform = GetComponent<RectTransform> ();
	}

	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera) {
		Vector3 worldPoint = Vector3.zero;
		bool ansewer = RectTransformUtility.ScreenPointToWorldPointInRectangle (rectTransform, screenPos, eventCamera, out worldPoint);

		if(ansewer) 
			ansewer = myCollider.OverlapPoint ((Vector2)worldPoint);

		return ansewer;
	}

}
