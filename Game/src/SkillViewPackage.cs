/*
 * How one skill looks on its button.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillViewPackage
{
    public int id;
    public Sprite icon;
}
