/*
 * Projectile effect: SetEffect shows it with sound and, when automatic, schedules its end after
 * lifeTime. DestroyEffect cancels that schedule before hiding it.
 */
using UnityEngine;

public class FxProjectile : FxContent
{
    [Header("Fx_Projectile")]
    public float speed = 10f;
    public bool automaticBehaviour = false; //Flies on by itself and ends after its life time
    public float lifeTime = 2f;

    public void SetEffect()
    {
        gameObject.SetActive(true);
        EnableSound();

        if (automaticBehaviour)
        {
            Invoke("DestroyEffect", lifeTime);
        }
    }

    public void DestroyEffect()
    {
        CancelInvoke("DestroyEffect");
        DisableSound();
        DisableFx();
    }
}
