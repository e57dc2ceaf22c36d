/*
 * The colours of one kind of floating number: the text and, by position, its outlines and shadows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ValueEffectCollorPackage
{
    public Color numberColor = Color.white;
    public List<Color> outlineColor = new List<Color>();
    public List<Color> shadowColor = new List<Color>();
}
