/*
 * Turns the text cells of the balancing tables into values. GameDataUtils reads stat ranges, skill
 * effect lists and break lists for JsonReader. GetSkillDescription fills a skill's description
 * template with numbers worked out from the caster, the target and the skill's effects, then
 * evaluates them with ExpressionParser. StringFilter holds the delimiter scanning that all of
 * these rely on.
 */
namespace TranslateGameDataUtils
{
    using System.Collections.Generic;
    using System.Globalization;
    using ExpressionParse;

    /// <summary>
    /// Simple class to read characters imported data.
    /// </summary>
    public static class GameDataUtils
    {
        #region STATIC PROPERTIES

        /// <summary>
        /// Return content from reader.
        /// </summary>
        public static int[] GetCharacterStatusContent(string content)
        {
            // A cell such as "10 [25.5]" splits into 10 before the bracket and 25.5 inside; each
            // is parsed as float and truncated, giving {10, 25}. Without brackets the max part is
            // empty and float.Parse throws.
            string value = StringFilter.GetBeforeContent(content, '[').Replace(" ", string.Empty);
            string maxValue = StringFilter.GetContent(content, '[', ']').Replace(" ", string.Empty);
            return new int[2] { (int)float.Parse(value, CultureInfo.InvariantCulture), (int)float.Parse(maxValue, CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// Get behaviours from reader.
        /// </summary>
        public static List<ActionEffect> GetBehaviourList(string text)
        {
            List<ActionEffect> list = new List<ActionEffect>();

            // Entries are separated by ; and empty pieces, such as one after a trailing ;, are
            // skipped. Each entry has the form (target,type)[v1,v2,...].
            List<string> effectsSplit = new List<string>(text.Split(';'));
            foreach (string eff in effectsSplit)
            {
                if (eff == string.Empty)
                {
                    continue;
                }

                string content = StringFilter.GetContent(eff, '(', ')', true);
                string indexisContent = StringFilter.GetContent(eff, '[', ']', true);

                List<string> split = new List<string>(content.Split(','));
                List<string> indexs = new List<string>(indexisContent.Split(','));

                for (int i = 0; i < indexs.Count; i++)
                {
                    indexs[i] = indexs[i].Replace(" ", string.Empty).Replace(",", string.Empty);
                }

                // A type with the suffix Async, such as AttackBasicAsync, sets isAsync and is
                // parsed as AttackBasic.
                bool isAsync = split[1].Contains("Async");
                if (isAsync)
                {
                    split[1] = StringFilter.RemoveContentFromString(split[1], "Async");
                }

                // The bracketed values stay strings in indexs; their meaning depends on the effect
                // type, and they are parsed where used, as in GetSkillDescription.
                ActionEffect behaviour = new ActionEffect()
                {
                    isAsync = isAsync,
                    target  = (ActionTarget) System.Enum.Parse(typeof(ActionTarget), split[0]),
                    effect  = (ActionType) System.Enum.Parse(typeof(ActionType), split[1]),
                    indexs  = indexs,
                };

                list.Add(behaviour);
            }

            return list;
        }

        /// <summary>
        /// Get break behaviours from reader.
        /// </summary>
        public static List<ActionType> GetBreakBehaviourList(string text)
        {
            List<ActionType> list = new List<ActionType>();

            // A null cell gives an empty list; otherwise comma-separated ActionType names are
            // parsed, with spaces removed and empty names skipped.
            if(text == null)
            {
                return list;
            }

            List<string> effectsSplit = new List<string>(text.Split(','));
            foreach (string eff in effectsSplit)
            {
                string content = eff.Replace(" ", string.Empty).Replace(",", string.Empty);
                if (content == string.Empty)
                {
                    continue;
                }

                list.Add((ActionType)System.Enum.Parse(typeof(ActionType), content));
            }

            return list;
        }

        /// <summary>
        /// Get description.
        /// </summary>
        public static string GetSkillDescription(CharacterBehaviour caster, CharacterBehaviour target, Skills skill)
        {
            if(skill.description == null)
            {
                return string.Empty;
            }

            if(skill.description == string.Empty)
            {
                return string.Empty;
            }

            string description = skill.description;
            List<string> contents = new List<string>();

            #region SEPARATE VALUES

            // First pass: each [expression] in the text is moved into contents and replaced by a
            // numbered slot {n}, at most 100 times. Replace swaps every identical occurrence, so
            // repeated copies of one expression share a slot.
            int index = 0;
            while (index < 100)
            {
                if (description.Contains("[") && description.Contains("]"))
                {
                    string value = StringFilter.GetContent(description, '[', ']');
                    contents.Add(value);
                    description = description.Replace("[" + value + "]", "{" + index + "}");

                    index++;
                }
                else
                {
                    break;
                }
            }

            #endregion

            #region CONVERTING

            ExpressionParser parser = new ExpressionParser();

            for (int i = 0, count = contents.Count; i < count; i++)
            {
                string content = contents[i];

                #region SEPARATE PARAMS

                // Inside one expression, each (parameter) is moved to strs and replaced by {j},
                // the same way as in the outer pass.
                List<string> strs = new List<string>();
                int idx = 0;
                while (idx < 100)
                {
                    if (content.Contains("(") && content.Contains(")"))
                    {
                        string value = StringFilter.GetContent(content, '(', ')');
                        strs.Add(value);
                        content = content.Replace("(" + value + ")", "{" + idx + "}");

                        idx++;
                    }
                    else
                    {
                        break;
                    }
                }

                #endregion

                #region REPLACE PARAMS

                for (int j = 0; j < idx; j++)
                {
                    string[] split = strs[j].Split(',');
                    switch (split.Length)
                    {
                        // A single word is lenght or range, read from the skill; anything else is
                        // an effect index whose value is computed below.
                        case 1:
                            bool getIndex = false;
                            switch (split[0].ToLower())
                            {
                                default:
                                    getIndex = true;
                                    break;

                                case "lenght":
                                    strs[j] = skill.lenght.ToString();
                                    break;

                                case "range":
                                    strs[j] = skill.range.ToString();
                                    break;
                            }

                            // caster is read only for attack, HealPower and Bleeding effects, and
                            // target only for HealPercent, so either may be null when the
                            // description refers to no such effect.
                            if (getIndex)
                            {
                                ActionEffect effect = skill.effects[int.Parse(split[0])];
                                switch (effect.effect)
                                {
                                    case ActionType.AttackBasic:
                                    case ActionType.AttackToTarget:
                                    case ActionType.AttackMaxTarget:
                                    case ActionType.AttackDelay:
                                        // Attack effects scale the caster's attack when effectType
                                        // is 0, and power otherwise, by indexs[0]; attack 10 with
                                        // indexs[0] 1.5 gives 15.
                                        strs[j] = ((int)
                                                   (
                                                        (skill.effectType == EffectType.Physical ? caster.status.attack : caster.status.power) * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture)
                                                   )
                                                  ).ToString();
                                        break;

                                    case ActionType.HealPercent:
                                        // HealPercent takes indexs[0] as a percent of the target's
                                        // basic health: 20 of 300 gives 60.
                                        strs[j] = ((int)(target.statusBasic.health * (float.Parse(effect.indexs[0], CultureInfo.InvariantCulture) / 100))).ToString();
                                        break;

                                    case ActionType.HealPower:
                                        strs[j] = ((int)(caster.status.power * float.Parse(effect.indexs[0], CultureInfo.InvariantCulture))).ToString();
                                        break;

                                    case ActionType.Bleeding:
                                        // Bleeding uses indexs[1], not indexs[0], as the attack
                                        // multiplier.
                                        strs[j] = ((int)(caster.status.attack * float.Parse(effect.indexs[1], CultureInfo.InvariantCulture))).ToString();
                                        break;

                                    // Other effect types leave the text unchanged, so the index
                                    // number itself enters the expression.
                                    default: break;
                                }
                            }
                            break;

                        case 2:
                            // Two numbers k,m insert the raw value indexs[m] of effect k.
                            strs[j] = skill.effects[int.Parse(split[0])].indexs[int.Parse(split[1])];
                            break;
                    }
                }

                for (int j = 0; j < idx; j++)
                {
                    content = content.Replace("{" + j + "}", strs[j]);
                }

                #endregion

                // The filled expression is evaluated to a number. "Deals [(0)*2] damage", with the
                // attack case above, becomes 15*2, then 30, giving "Deals 30 damage".
                contents[i] = parser.EvaluateExpression(content).Value.ToString();
            }

            for (int i = 0; i < index; i++)
            {
                description = description.Replace("{" + i + "}", contents[i]);
            }

            // A literal backslash-n in the sheet text becomes a real line break.
            description = description.Replace("\\n", System.Environment.NewLine);
            return description;

            #endregion
        }

        //--------------------------------

        #endregion
    }

    /// <summary>
    /// Utils function to filter strings.
    /// </summary>
    public class StringFilter
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Get text content.
        /// </summary>
        public static string GetContent(string text, char start, char end, bool removeKey = true)
        {
            // Collects the characters after the first start char up to the first end char; with
            // removeKey false the delimiters are kept. Text with no start char gives an empty
            // string. Delimiters are not nested: (a(b)c) gives ab.
            string val = string.Empty;
            bool add = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (c == start)
                {
                    if (!removeKey)
                    {
                        val += c;
                    }

                    add = true;
                    continue;
                }
                else if (c == end)
                {
                    if (!removeKey)
                    {
                        val += c;
                    }
                    break;
                }

                if (add)
                {
                    val += c;
                }
            }
            return val;
        }

        /// <summary>
        /// Get content before the flag
        /// </summary>
        public static string GetBeforeContent(string text, char flag)
        {
            // Returns the text before the first flag, or the whole text when there is none, with
            // all spaces removed; "Mode (true)" with ( gives Mode.
            string value = string.Empty;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == flag)
                {
                    break;
                }

                value += c;
            }

            value = value.Replace(" ", string.Empty);
            return value;
        }

        /// <summary>
        /// Get content after the flag
        /// </summary>
        public static string GetAfterContent(string text, char flag)
        {
            // Returns what follows the first flag, with any later flag characters dropped and
            // spaces kept; "1-2-3" with - gives 23, and text with no flag gives an empty string.
            string value = string.Empty;
            bool activate = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == flag)
                {
                    activate = true;
                    continue;
                }

                if (activate)
                {
                    value += c;
                }
            }

            return value;
        }

        /// <summary>
        /// Remove content from the string
        /// </summary>
        public static string RemoveContentFromString(string text, string toRemove)
        {
            // Only the first occurrence is removed.
            if (text.Contains(toRemove))
            {
                return text.Remove(text.IndexOf(toRemove), toRemove.Length);
            }
            return text;
        }

        #endregion
    }
}
