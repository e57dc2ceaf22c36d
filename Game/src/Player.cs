/*
 * Holds one player's profile: currency, rank, stats, owned heroes, chests and team, serialized
 * whole by JsonUtility into PlayerPrefs. SetNewPlayer builds a fresh profile and opens the game
 * data's start chest through ChestManager. SetAIPlayer builds an AI opponent from a PlayFab
 * profile, using every hero that has at least three skills. GetLocalPlayer loads the saved profile
 * or builds a new one, and SaveLocalPlayer writes it back under the same key. Team slots in
 * preferences hold character ids, which GetSelectCharacter resolves through GetCharacter.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab.AdminModels;

[System.Serializable]
public class Player
{
    public string id = string.Empty;
    public string name = string.Empty;

    public int level = 0;
    public int levelXp = 0;
    public int rankPosition = 0;
    public int rankValue = 0;
    public int winCount = 0;
    public int loseCount = 0;
    public int gold = 0;
    public int diamonds = 0;

    public string versionName;

    public List<PlayerCharacter> characters = new List<PlayerCharacter>();
    public List<Chest> chests = new List<Chest>();
    public PlayerPreferences preferences = new PlayerPreferences();

    /// <summary>
    /// Set new player.
    /// </summary>
    public void SetNewPlayer(string newId, string newName)
    {
        // The start chest, and the hero data used while opening it, come from GameManager's data,
        // which must be loaded by now.
        GameData data = GameManager.Instance.data;

        this.id = newId;
        id = newId; 
        name = newName;

        level = 1;
        levelXp = 0;

        this.gold = 0;

        characters = new List<PlayerCharacter>();
        chests = new List<Chest>()
        {
            data.startChest
        };

        // The team list must exist before the chest opens, because GetCardAction adds new heroes
        // to it.
        preferences = new PlayerPreferences(){ selectCharacters = new List<int>() };

        //Lets to add the start chest cards. 
        ChestManager.OpenChest(this, chests[0]);
        // The start chest is opened at once and dropped, so a new player starts with its rewards
        // and an empty chest list.
        chests.RemoveAt(0);

        LogManager.PrintLog("NEW PLAYER", false);

        versionName = Application.version;
    }

    /// <summary>
    /// Set new ai player
    /// </summary>
    public void SetAIPlayer(PlayerProfile profile)
    {
        GameData data = GameManager.Instance.data;

        id = profile.PlayerId;
        name = profile.DisplayName.Replace("_AI", string.Empty);

        level = 1;
        levelXp = 0;

        // Missing PlayFab statistics fall back to the configured start rank and to zero wins and
        // losses.
        rankValue = profile.Statistics.ContainsKey("Rank") ? profile.Statistics["Rank"] : data.rank.startRank;
        winCount = profile.Statistics.ContainsKey("Wins") ? profile.Statistics["Wins"] : 0;
        loseCount = profile.Statistics.ContainsKey("Loses") ? profile.Statistics["Loses"] : 0;

        gold = 0;

        characters = new List<PlayerCharacter>();
        chests = new List<Chest>();

        preferences = new PlayerPreferences() { selectCharacters = new List<int>() };

        List<int> ids = new List<int>();
        foreach (Character c in data.characters)
        {
            PlayerCharacter playerCharacter = new PlayerCharacter()
            {
                cardsCount = 0,
                characterId = c.id,
                level = 1,
                skillDate = new List<PlayerSkillInfo>(),
                enablesSkills = new List<int>(),
            };

            foreach (CharacterSkill s in c.skills)
            {
                playerCharacter.enablesSkills.Add(s.skillId);
            }

            // Heroes with fewer than three skills are left out of both the roster and the pool of
            // team candidates.
            if (c.skills.Count < 3)
            {
                continue;
            }

            characters.Add(playerCharacter);
            ids.Add(c.id);
        }

        // Each pick removes the id from the pool, so the three team slots hold distinct heroes.
        while (preferences.selectCharacters.Count < 3)
        {
            int i = Random.Range(0, ids.Count);
            preferences.selectCharacters.Add(ids[i]);
            ids.RemoveAt(i);
        }

        preferences.selectCharacters.Sort((x, y) => Random.Range(0, 2) == 0 ? -1 : 0);

        versionName = Application.version;
    }

    #region BASE PROPERTIES

    /// <summary>
    /// Adds a possibly negative amount and holds the balance at 0 rather than below it; 50 plus -80
    /// gives 0.
    /// </summary>
    public void GoldImplement(int value)
    {
        gold += value;

        if (gold < 0)
        {
            gold = 0;
        }
    }

    /// <summary>
    /// Applies the same zero clamp to rank as GoldImplement does to gold, then refreshes the local
    /// user's leaderboard entry.
    /// </summary>
    public void RankImplement(int value)
    {
        rankValue += value;

        if (rankValue < 0)
        {
            rankValue = 0;
        }

        LeaderboardManager.UpdateLocalUser();
    }

    #endregion

    #region CHARACTER PROPERTIES

    /// <summary>
    /// Linear search by character id; returns the first match, or null when the hero is not owned.
    /// </summary>
    public PlayerCharacter GetCharacter(int id)
    {
        foreach (PlayerCharacter c in characters)
        {
            if(c.characterId == id)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Resolves a team slot to the owned hero; an index past the team size gives null, as does an
    /// id the player does not own.
    /// </summary>
    public PlayerCharacter GetSelectCharacter(int index)
    {
        if(index >= preferences.selectCharacters.Count)
        {
            return null;
        }

        int characterId = preferences.selectCharacters[index];
        return GetCharacter(characterId);
    }

    public void BuyCharacterUpgrade(PlayerCharacter c)
    {
        // The cost of the next step is the upgrade entry at the current level, so a level-1 hero
        // pays upgrades[1]. GetCharacterList builds ten entries, so the level must stay below 10.
        // Callers must make sure gold and cards cover the cost, since they are subtracted here
        // without a check.
        CharacterUpgrade up = GameManager.Instance.data.GetCharacter(c.characterId).upgrades[c.level];
        gold -= up.goldCost;
        c.cardsCount -= up.cardCost;
        c.level++;
    }

    public void ToggleCharacterTeam(int index, PlayerCharacter c)
    {
        // Overwrites one team slot; the index must already exist in selectCharacters.
        preferences.selectCharacters[index] = c.characterId;
    }

    #endregion

    //--------------------------------------------

    #region STATIC PROPERTIES

    /// <summary>
    /// Get saves clone
    /// </summary>
    public static Player GetDummiePlayer(string id, string registerName)
    {
        Player dummie = new Player();
        dummie.SetNewPlayer(id, registerName);
        return dummie;
    }

    /// <summary>
    /// Get Local save
    /// </summary>
    public static Player GetLocalPlayer(string id, string name)
    {
        Player data = new Player();

        // Profiles are keyed per player id as ProfileData[id], the same key SaveLocalPlayer
        // writes.
        if (PlayerPrefs.HasKey(string.Format("ProfileData[{0}]", id)))
        {
            data = JsonUtility.FromJson<Player>(PlayerPrefs.GetString(string.Format("ProfileData[{0}]", id)));

            // Each listed character id that the loaded save does not own is granted through a
            // one-card chest. Because qtd is 1, ReviewCard does not roll, and each gives the hero
            // with zero spare cards. The result is not saved here.
            List<int> newCharacters = new List<int>()
            {
                4, 5,
            };
            foreach (PlayerCharacter pChar in data.characters)
            {
                if (newCharacters.Contains(pChar.characterId))
                {
                    newCharacters.Remove(pChar.characterId);
                }
            }

            if (newCharacters.Count > 0)
            {
                Chest chest = new Chest()
                {
                    cards = new List<ChestCard>(),
                    openingTime = 0,
                };
                foreach (int i in newCharacters)
                {
                    chest.cards.Add(
                        new ChestCard()
                        {
                            qtd = 1,
                            qtdMin = 1,
                            qtdMax = 1,
                            card = new Card()
                            {
                                rarity = CardRarity.Random,
                                type = CardType.Character,
                                content = i,
                            },
                        }
                    );
                }

                ChestManager.OpenChest(data, chest);
            }
        }
        else
        {
            data = GetDummiePlayer(id, name);
        }
        
        return data;
    }

    /// <summary>
    /// Get player clone
    /// </summary>
    public static Player GetClonePlayer(Player clone)
    {
        // Preferences is a new object with its own copy of selectCharacters, so team changes on the
        // clone leave the original alone; versionName is not copied.
        return new Player()
        {
            id = clone.id,
            name = clone.name,
            level = clone.level,
            levelXp = clone.levelXp,
            rankPosition = clone.rankPosition,
            rankValue = clone.rankValue,
            winCount = clone.winCount,
            loseCount = clone.loseCount,
            gold = clone.gold,
            diamonds = clone.diamonds,
            characters = ListUtil.Clone(clone.characters),
            chests = ListUtil.Clone(clone.chests),
            preferences = new PlayerPreferences() { selectCharacters = new List<int>(clone.preferences.selectCharacters) },
        };
    }

    /// <summary>
    /// Save in local system.
    /// </summary>
    public static void SaveLocalPlayer(Player data)
    {
        // PlayerPrefs.Save writes the pending preferences to disk right away instead of at
        // application exit.
        PlayerPrefs.SetString(string.Format("ProfileData[{0}]", data.id), JsonUtility.ToJson(data));
        PlayerPrefs.Save();
    }

    #endregion
}
