/*
 * One player's block of the game-over screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class EndGamePlayer
{
    public Text name;
    public GameObject loseBackground;
    public GameObject winBackground;
}
