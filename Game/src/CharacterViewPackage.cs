/*
 * How one hero looks: its model prefab, the id of its basic attack effect and its portraits for the
 * hub, the battle and the game-over screen.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterViewPackage
{
    public int id;
    public CharacterBehaviour model;
    public int fxBasicAttackId;
    public Color backgroundColor = Color.white;

    [Header("Hub")]
    public Sprite iconFaceEnable;
    public Sprite iconFullEnable;

    [Header("Gameplay")]
    public Sprite iconFaceGameplayLife;
    public Sprite iconFaceGameplayDie;

    [Header("End Game")]
    public Sprite iconFaceEndGameWon;
    public Sprite iconFaceEndGameDie;
}
