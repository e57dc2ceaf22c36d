/*
 * Board-placed effect. Showing it plays enable sounds (only when viewEffect is set) and fires the
 * FxStart trigger, and hiding it plays disable sounds, returns it to the effect pool and fires
 * FxEnd. Its coroutine narrows the given hexagon parts to valid targets for its action and runs
 * that action from its origin character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FxBoardPart : FxContent
{
    [Header("Fx_Board_Part")]
    public GameObject viewEffect;
    public Animator viewAnim;
    
    public CharacterActions action;
    public CharacterBehaviour origin;

    public void SetActive(bool state)
    {
        gameObject.SetActive(state);

        if(state)
        {
            if(viewEffect != null)
            {
                EnableSound();

                viewEffect.gameObject.SetActive(true);
            }

            if(viewAnim != null)
            {
                viewAnim.SetTrigger("FxStart");
            }
        }
        else
        {
            DisableSound();
            DisableFx();

            if(viewAnim != null)
            {
                viewAnim.SetTrigger("FxEnd");
            }
        }
    }



    public IEnumerator EffectBehaviour(List<HexagonTablePart> parts)
    {
        print("SET ACTION LOCAL EFFECT");

        parts = HexagonTableManager.Instance.FilterListForTargets(parts, action, origin);

        // If filtering leaves no target, neither the sound nor the action runs.
        if(parts.Count > 0)
        {
            BehaviourSound();
            yield return StartCoroutine(CharacterBehaviour.ActionBehaviour(origin, action, parts, false, true));
        }
    }
}
