/*
 * Applies a colour package to the number text and to its outline and shadow effects, matching them
 * by position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GUIGameplayValueEffectContent : MonoBehaviour
{
    public Text text;
    public List<Outline> outlines = new List<Outline>();
    public List<Shadow> shadows = new List<Shadow>();

    public void SetColor(ValueEffectCollorPackage pack)
    {
        text.color = pack.numberColor;
        // Stops at the shorter of the two lists, so extra effects or extra colours are left
        // unchanged.
        for (int i = 0; i < outlines.Count && i < pack.outlineColor.Count; i++)
        {
            outlines[i].effectColor = pack.outlineColor[i];
        }
        for(int i = 0; i < shadows.Count && i < pack.shadowColor.Count; i++)
        {
            shadows[i].effectColor = pack.shadowColor[i];
        }
    }
}
