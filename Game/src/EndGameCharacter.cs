/*
 * One hero of the game-over screen: its end state and its portrait.
 */
using System;
using UnityEngine.UI;

[Serializable]
public class EndGameCharacter
{
    public Image endState;
    public Image characterIcon;
}
