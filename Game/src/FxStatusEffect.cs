using UnityEngine;

public class FxStatusEffect : FxContent
{
    [HideInInspector]
    public bool isEnable;

    //Shown while the turn effect lasts, then back to the pool
    public void SetState(bool state)
    {
        if (state == isEnable)
        {
            return;
        }

        isEnable = state;

        if (state)
        {
            gameObject.SetActive(true);
            EnableSound();
        }
        else
        {
            DisableSound();
            DisableFx();
        }
    }
}
