using UnityEngine;

public class FxStatic : FxContent
{
    [Header("Fx_Static")]
    public Transform rotatePivot;
    public float particleTime = 1f;

    [HideInInspector]
    public bool enableParticle;

    private CharacterBehaviour caster;

    private void Awake()
    {
        if (rotatePivot == null)
        {
            rotatePivot = transform;
        }
    }

    //Plays the particle; when it ends the caster is told (MagicRegister) and the effect goes back to the pool
    public void SetEffect(CharacterBehaviour caster)
    {
        this.caster = caster;
        enableParticle = true;
        gameObject.SetActive(true);
        EnableSound();
        Invoke("EndParticle", particleTime);
    }

    void EndParticle()
    {
        enableParticle = false;
        DisableSound();
        if (caster != null)
        {
            caster.MagicRegister(0);
            caster = null;
        }
        DisableFx();
    }
}
