/*
 * Pools effect instances by id. SendFx hands out an inactive pooled instance, or instantiates one
 * from the prefab list under this object, and AddPoolContent takes instances back. LoadingFx
 * gathers the ids of the common effects and of every spell effect in the given characters' basic,
 * skill and passive actions, then warms the pool with one instance of each, one per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last FxManager to wake is the one served by Instance.
    /// </summary>
    private static FxManager instance;
    public static FxManager Instance { get { return instance; } }

    [Header("Fx_Manager")]
    public List<FxContent> prefabs = new List<FxContent>(); //Effects by Id
    public List<int> commonFx = new List<int>() { 20, 39, 94, 95, 96, 97, 98, 99, 100 }; //Status, death, reflect and empty cell effects

    private List<FxContent> pool = new List<FxContent>();

    private void Awake()
    {
        instance = this;
    }

    //Returns a free instance of the effect (inactive), from the pool or a new one
    public FxContent SendFx(int id)
    {
        // Scans from the end so that RemoveAt leaves the unvisited indexes valid, and drops
        // destroyed entries on the way.
        for (int i = pool.Count - 1; i >= 0; i--)
        {
            if (pool[i] == null)
            {
                pool.RemoveAt(i);
            }
            else if (pool[i].Id == id)
            {
                FxContent content = pool[i];
                // Removed from the pool so the same instance is not handed out twice before it
                // comes back through AddPoolContent.
                pool.RemoveAt(i);
                return content;
            }
        }

        FxContent prefab = GetPrefab(id);
        // An id with no prefab is logged and gives null.
        if (prefab == null)
        {
            LogManager.PrintLog(string.Format("FX NOT FOUND: {0}", id));
            return null;
        }

        FxContent fx = Instantiate(prefab, transform);
        fx.Id = id;
        fx.gameObject.SetActive(false);
        return fx;
    }

    public void AddPoolContent(FxContent content)
    {
        // Null and duplicate entries are ignored, so LoadingFx can pass on a null from SendFx.
        if (content != null && !pool.Contains(content))
        {
            pool.Add(content);
        }
    }

    private FxContent GetPrefab(int id)
    {
        foreach (FxContent prefab in prefabs)
        {
            if (prefab != null && prefab.Id == id)
            {
                return prefab;
            }
        }
        return null;
    }

    //Creates one pooled instance of every effect the characters' actions use, a frame at a time
    public static IEnumerator LoadingFx(List<CharacterBehaviour> characters)
    {
        if (Instance == null)
        {
            yield break;
        }

        List<int> ids = new List<int>(Instance.commonFx);
        foreach (CharacterBehaviour character in characters)
        {
            List<CharacterActions> actions = new List<CharacterActions>(character.basicActions);
            actions.AddRange(character.actions);
            foreach (PassiveEffect passive in character.effectPassive)
            {
                actions.Add(passive.action);
            }

            foreach (CharacterActions action in actions)
            {
                foreach (ActionEffect effect in action.effects)
                {
                    switch (effect.effect)
                    {
                        case ActionType.SpellLine:
                        case ActionType.SpellParable:
                        case ActionType.SpellStatic:
                        case ActionType.SpellStaticToTarget:
                        case ActionType.MultipleSpellStatic:
                        case ActionType.SpellLocal:
                            int id;
                            // The first index entry holds the effect id. Empty lists and
                            // non-numeric entries add nothing, and duplicates are kept out.
                            if (effect.indexs.Count > 0 && int.TryParse(effect.indexs[0], out id) && !ids.Contains(id))
                            {
                                ids.Add(id);
                            }
                            break;
                    }
                }
            }
        }

        foreach (int id in ids)
        {
            // Skips ids with no prefab and ids already pooled, so calling this again does not pile
            // up extra instances.
            if (Instance.GetPrefab(id) == null || Instance.pool.Exists(p => p != null && p.Id == id))
            {
                continue;
            }
            Instance.AddPoolContent(Instance.SendFx(id));
            // Yields after each instance, so the instantiation is spread over frames.
            yield return null;
        }
    }
}
