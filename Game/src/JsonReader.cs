/*
 * Loads balancing tables from JSON text with JsonUtility. ReaderGameData copies the first
 * balancing row into static timing, network, GUI and AI settings of other classes and into
 * data.rank. ReaderCharacterData turns the character and skill rows into Character and Skills
 * objects on the given GameData and then links them. Every table value arrives as a string and is
 * parsed here. A faulty character or skill row is logged and skipped without stopping the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using TranslateGameDataUtils;
using System.Globalization;

/// <summary>
/// Read all data imported.
/// </summary>
public class JsonReader 
{
    #region STATIC PROPERTIES

    /// <summary>
    /// Reader game data.
    /// </summary>
    public static void ReaderGameData(string jsonData, GameData data)
    {
        // jsonData must be a JSON object with a GAME_BALANCING array whose entries hold every
        // setting as a string.
        JsonGameBalancingData resourceData = JsonUtility.FromJson<JsonGameBalancingData>(jsonData);

        // Only row 0 of GAME_BALANCING is read; an empty table makes this index throw before any
        // setting is changed.
        BattleManager.maxTimeToPlay = float.Parse(resourceData.GAME_BALANCING[0].BATTLE_MaxTurnTime, CultureInfo.InvariantCulture);
        BattleManager.alertTime = float.Parse(resourceData.GAME_BALANCING[0].BATTLE_AlertTurnTime, CultureInfo.InvariantCulture);
        // Any text containing true, in any letter case, turns the flag on.
        CharacterBehaviour.canWalkAndSkill = resourceData.GAME_BALANCING[0].BATTLE_CanWalkAndSpell.ToLower().Contains("true");
        // The table gives a whole percent, which is stored as a fraction: 25 becomes 0.25.
        CharacterBehaviour.staticSkillMultiply = int.Parse(resourceData.GAME_BALANCING[0].BATTLE_DontWalkBonusSpellPorcent) / 100f;

        data.rank.startRank = int.Parse(resourceData.GAME_BALANCING[0].RANK_StartRank);
        data.rank.eloGain = int.Parse(resourceData.GAME_BALANCING[0].RANK_EloGain);
        data.rank.eloLoss = int.Parse(resourceData.GAME_BALANCING[0].RANK_EloLoss);
        data.rank.BaseDivisor = int.Parse(resourceData.GAME_BALANCING[0].RANK_BaseDivisor);
        data.rank.RatioDivisor = int.Parse(resourceData.GAME_BALANCING[0].RANK_RatioDivisor);

        ConnectionController.pingDelay = float.Parse(resourceData.GAME_BALANCING[0].NETWORKING_PingDelay, CultureInfo.InvariantCulture);
        ConnectionController.maxPingTime = float.Parse(resourceData.GAME_BALANCING[0].NETWORKING_MaxPingTime, CultureInfo.InvariantCulture);
        GuiPersistentManager.matchmakerTimeOut = float.Parse(resourceData.GAME_BALANCING[0].NETWORKING_MatchmakinTimeOut, CultureInfo.InvariantCulture);

        GUIGameplayValueEffect.appearTime = float.Parse(resourceData.GAME_BALANCING[0].GUI_FxHealthChangeValueAppearTime, CultureInfo.InvariantCulture);
        GUIGameplayValueEffect.viewTime = float.Parse(resourceData.GAME_BALANCING[0].GUI_FxHealthChangeValueViewTime, CultureInfo.InvariantCulture);

        AiBehaviour.aiSimulateTime = float.Parse(resourceData.GAME_BALANCING[0].AI_SimulateTime, CultureInfo.InvariantCulture);
        AiBehaviour.aiAutoBattleTime = float.Parse(resourceData.GAME_BALANCING[0].AI_AutoBattleTime, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reader character data.
    /// </summary>
    public static void ReaderCharacterData(string jsonData, GameData data)
    {
        JsonCharacterBalancingData resourceData = JsonUtility.FromJson<JsonCharacterBalancingData>(jsonData);

        data.characters = GetCharacterList(resourceData.CHARACTERS);
        data.skills     = GetSkillList(resourceData.SKILLS);

        // Linking runs last because it needs both the character list and the skill list in place.
        data.SetCharacterSkillsLink();
    }

    /// <summary>
    /// Reader character data.
    /// </summary>
     static List<Character> GetCharacterList(List<JsonCharacterData> characterData)
    {
        List<Character> characters = new List<Character>();

        // A null list yields an empty character list, so later lookups find nothing instead of
        // failing here.
        if(characterData == null)
        {
            Debug.Log("Dont loading characters");
            return characters;
        }

        foreach (JsonCharacterData cData in characterData)
        {
            // Each row has its own try block, so a bad enum name or number drops only that hero
            // and writes the exception to the log.
            try
            {
                Character character = new Character
                {
                    profile = (ClassType) System.Enum.Parse(typeof(ClassType), cData.CLASS_TYPE),
                    name = cData.CHARACTER,

                    lore = cData.LORE,
                    skills = new List<CharacterSkill>(),
                    upgrades = new List<CharacterUpgrade>(),
                };
                
                // ID may hold several comma-separated numbers; only the first becomes the id, so
                // "3, 7" gives 3.
                List<string> keyValues = new List<string>(cData.ID.Split(','));
                for (int i = 0; i < keyValues.Count; i++)
                {
                    int idd = int.Parse(keyValues[i].Replace(" ", string.Empty).Replace(",", string.Empty));

                    switch (i)
                    {
                        case 0:
                            character.id = idd;
                            break;

                        default:
                            break;
                    }
                }

                CharacterStatus cStatusMin = new CharacterStatus();
                CharacterStatus cStatusMAx = new CharacterStatus();
                int[] newValues = new int[2];

                // Each stat cell has the form min[max], which GetCharacterStatusContent reads into
                // the lowest and highest values.
                newValues       = GameDataUtils.GetCharacterStatusContent(cData.POWER);
                cStatusMin.power = newValues[0];
                cStatusMAx.power = newValues[1];

                newValues          = GameDataUtils.GetCharacterStatusContent(cData.AGILITY);
                cStatusMin.agility = newValues[0];
                cStatusMAx.agility = newValues[1];

                newValues          = GameDataUtils.GetCharacterStatusContent(cData.HEALTH);
                cStatusMin.health  = newValues[0];
                cStatusMAx.health  = newValues[1];

                newValues         = GameDataUtils.GetCharacterStatusContent(cData.SPEED);
                cStatusMin.speed  = newValues[0];
                cStatusMAx.speed  = newValues[1];

                newValues        = GameDataUtils.GetCharacterStatusContent(cData.ATTACK);
                cStatusMin.attack = newValues[0];
                cStatusMAx.attack = newValues[1];

                newValues                    = GameDataUtils.GetCharacterStatusContent(cData.DEFENSE_P);
                cStatusMin.defensePhysical   = newValues[0];
                cStatusMAx.defensePhysical   = newValues[1];

                newValues                    = GameDataUtils.GetCharacterStatusContent(cData.DEFENSE_M);
                cStatusMin.defenseMagical    = newValues[0];
                cStatusMAx.defenseMagical    = newValues[1];

                newValues          = GameDataUtils.GetCharacterStatusContent(cData.SALARY);
                cStatusMin.salary  = newValues[0];
                cStatusMAx.salary  = newValues[1];

                // Ten upgrade steps, 0 to 9, are built between the min and max stats;
                // BuyCharacterUpgrade picks the step by the hero's level.
                for (int i = 0; i < 10; i++)
                {
                    character.upgrades.Add(CharacterUpgrade.GetUpgradePermutation(cStatusMin, cStatusMAx, i));
                }

                characters.Add(character);
            }
            catch (System.Exception e)
            {
                LogManager.PrintLog(e.ToString(), false);
            }
        }

        LogManager.PrintLog("Loading_Characters", false);

        return characters;
    }

    /// <summary>
    /// Reader skill data.
    /// </summary>
    static List<Skills> GetSkillList(List<JsonSkillData> skillData)
    {
        List<Skills> skills = new List<Skills>();

        if (skillData == null)
        {
            Debug.Log("Dont loading skills");
            return skills;
        }

        foreach (JsonSkillData sData in skillData)
        {
            try
            {
                // CHARGE_TURN is stored plus one, so 2 becomes 3. SEARCH_MODE reads as Mode(true):
                // the text before ( names the AreaType and the text inside sets canJumpPart. RANGE
                // reads as a-b: hasCenter is set when a is 0 and range is b, so 0-2 gives a
                // centered range of 2.
                Skills skill = new Skills
                {
                    type = (SkillType) System.Enum.Parse(typeof(SkillType), sData.TYPE),
                    name = sData.NAME,

                    characterTarget = sData.LIMITED_TO,
                    startTurn = int.Parse(sData.START_TURN),
                    chargeTurn = int.Parse(sData.CHARGE_TURN) + 1,
                    maxUsedCount = int.Parse(sData.MAX_USED),

                    searchMode = (AreaType)System.Enum.Parse(typeof(AreaType), StringFilter.GetBeforeContent(sData.SEARCH_MODE, '(')),
                    canJumpPart = StringFilter.GetContent(sData.SEARCH_MODE, '(', ')', true).ToLower() == "true",

                    hasCenter = StringFilter.GetBeforeContent(sData.RANGE, '-') == "0",
                    range = int.Parse(StringFilter.GetAfterContent(sData.RANGE, '-')),

                    lenght = int.Parse(sData.LENGHT),
                    effectType = (EffectType) System.Enum.Parse(typeof(EffectType), sData.EFFECT_TYPE),

                    effects = GameDataUtils.GetBehaviourList(sData.BEHAVIOUR),
                    breakTurnEffect = GameDataUtils.GetBreakBehaviourList(sData.BREAK_BEHAVIOURS),
                    description = sData.DESCRIPTION,
                };

                // As for characters, only the first comma-separated number of ID is used.
                List<string> keyValues = new List<string>(sData.ID.Split(','));
                for (int i = 0; i < keyValues.Count; i++)
                {
                    int idd = int.Parse(keyValues[i].Replace(" ", string.Empty).Replace(",", string.Empty));

                    switch (i)
                    {
                        case 0:
                            skill.id = idd;
                            break;

                        default:
                            break;
                    }
                }

                skills.Add(skill);
            }
            catch (System.Exception e)
            {
                // A failed row is logged and left out, so its id is absent from data.skills.
                LogManager.PrintLog(e.ToString(), false);
            }
        }

        LogManager.PrintLog("Loading_Skills", false);

        return skills;
    }

    #endregion
}

/// <summary>
/// Simple class to read characters imported data.
/// </summary>
[System.Serializable]
public class JsonCharacterBalancingData
{
    /// <summary>
    /// JsonUtility fills fields by name, so these names must match the JSON keys exactly.
    /// </summary>
    public List<JsonCharacterData> CHARACTERS = new List<JsonCharacterData>();
    public List<JsonSkillData> SKILLS = new List<JsonSkillData>();
}

/// <summary>
/// Simple class to read gamebalancing imported data.
/// </summary>
[System.Serializable]
public class JsonGameBalancingData
{
    /// <summary>
    /// Holds the GAME_BALANCING rows; ReaderGameData uses only the first.
    /// </summary>
    public List<JsonGameData> GAME_BALANCING = new List<JsonGameData>();
}
