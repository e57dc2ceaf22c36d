/*
 * Timed effect. Enabling it shows the object, plays enable sounds and schedules EndTime after
 * lifeTime seconds, which plays disable sounds and hides it.
 */
using UnityEngine;

public class FxFixeCharacter : FxContent
{
    [Header("Fx_Fixe_Character")]
    public float lifeTime;

    [HideInInspector]
    public bool isEnable;

    public void SetState(bool state)
    {
        if(state == isEnable)
        {
            return;
        }

        isEnable = state;
        gameObject.SetActive(state);
        // Cancelling first leaves at most one pending timer, so re-enabling starts a fresh
        // countdown.
        CancelInvoke("EndTime");

        if(state)
        {
            Invoke("EndTime", lifeTime);
            EnableSound();
        }
    }

    void EndTime()
    {
        DisableSound();
        SetState(false);
    }
}
