/*
 * Turns the cards of a reward chest into changes on a player. OpenChest passes each card to
 * GetCardAction, which first settles the card's quantity through ReviewCard. It then adds gold,
 * diamonds or hero cards to the Player. A hero the player lacks is built from GameManager's game
 * data and may join the team. Everything is changed in place on the given Player, and nothing is
 * saved here.
 */
using UnityEngine;

public class ChestManager
{
    #region PUBLIC PROPERTIES

    #endregion

    #region PRIVATE PROPERTIES

    #endregion

    //-----------------------------------------------

    #region PUBLIC METHODS

    /// <summary>
    /// Open chest.
    /// </summary>
    public static void OpenChest(Player user, Chest c)
    {
        foreach (ChestCard card in c.cards)
        {
            GetCardAction(user, card);
        }
    }

    /// <summary>
    /// Get card action to user.
    /// </summary>
    public static void GetCardAction(Player user, ChestCard card)
    {
        // A quantity of zero or less leaves the amount open, so one is rolled now; a positive qtd
        // is used as it is.
        card = ReviewCard(card);

        switch (card.card.type)
        {
            case CardType.Gold:
                user.gold += card.qtd;
                break;

            case CardType.Diamond:
                user.diamonds += card.qtd;
                break;

            case CardType.Character:
                if(card.card.content == 4)
                {

                }

                bool exist = false;
                // Every entry with this id gets the cards; the loop does not stop at the first
                // match.
                for (int c = 0; c < user.characters.Count; c++)
                {
                    if (user.characters[c].characterId == card.card.content)
                    {
                        user.characters[c].cardsCount += card.qtd;
                        exist = true;
                    }
                }

                if (!exist)
                {
                    // One card of the stack becomes the hero itself, so a card with qtd 3 gives a
                    // new hero with 2 spare cards.
                    PlayerCharacter pCharacter = new PlayerCharacter() {
                        cardsCount = card.qtd - 1,
                        characterId = card.card.content,
                        level = 1,
                        skillDate = new System.Collections.Generic.List<PlayerSkillInfo>(),
                        enablesSkills = new System.Collections.Generic.List<int>(),
                    };

                    GameData data = GameManager.Instance.data;
                    Character character = data.GetCharacter(pCharacter.characterId);
                    // An id of -1 means the game data has no such hero; then no entry is created
                    // and the cards are not kept.
                    if (character.id != -1)
                    {
                        foreach (CharacterSkill s in character.skills)
                        {
                            pCharacter.enablesSkills.Add(s.skillId);
                        }

                        user.characters.Add(pCharacter);

                        // New heroes fill the team until it holds three ids.
                        if (user.preferences.selectCharacters.Count < 3)
                        {
                            user.preferences.selectCharacters.Add(card.card.content);
                        }
                    }
                }
                break;
            default: break;
        }
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Review card rewards.
    /// </summary>
    private static ChestCard ReviewCard(ChestCard card)
    {
        // Unity's integer Random.Range excludes its upper bound, so the +1 makes qtdMax reachable:
        // min 2 and max 4 roll 2, 3 or 4.
        if (card.qtd <= 0)
        {
            card.qtd = Random.Range(card.qtdMin, card.qtdMax + 1);
        }
        return card;
    }

    #endregion
}
