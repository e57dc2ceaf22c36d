/*
 * Shows the content object only when state is zero, hiding it otherwise.
 */
using UnityEngine;

public class EffectAnimSupport : MonoBehaviour
{
    public GameObject content = null;

    public void SetContent (int state)
    {
        content.SetActive (state == 0);
    }
}
