/*
 * Shows one floating number or label, coloured by kind, and hides it after a set time so the
 * manager can reuse it. The static appearTime and viewTime are shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIGameplayValueEffect : MonoBehaviour
{
    public static float appearTime;
    public static float viewTime;

    public Animator anim;
    public GUIGameplayValueEffectContent content;

    /// <summary>
    /// A "+" is added only for positive values outside state 0, so a normal hit of 25 shows "25"
    /// and a critical heal of 25 shows "+25". State 0 picks pallet 0 for damage and 1 otherwise;
    /// states 1 and 3 pick 2 and 3. Any other state keeps an empty package.
    /// </summary>
    public void SetValueEffect(int value, EffectType type, int state, List<ValueEffectCollorPackage> pallet)
    {
        string newValue = string.Format("{0}{1}", (value > 0 && state != 0 ? "+" : string.Empty), value);
        ValueEffectCollorPackage package = new ValueEffectCollorPackage();
        switch (state)
        {
            case 0: //Normal
                package = (type == EffectType.Damage ? pallet[0] : pallet[1]);
                break;
            case 1: //Critical
                package = pallet[2];
                break;
            case 3: //Bleed
                package = pallet[3];
                break;
        }

        if(content != null)
        {
            content.text.text = newValue;
            content.SetColor(package);
        }
        // With appearTime 0.5 the animator runs at speed 2. When appearTime is not positive, the
        // effect is never shown.
        if (appearTime > 0)
        {
            anim.speed = 1 / appearTime;
            SetActive(true);
        }
    }

    /// <summary>
    /// Shows the text as given and adds state 4, which uses pallet entry 4.
    /// </summary>
    public void SetValueEffect(string value, EffectType type, int state, List<ValueEffectCollorPackage> pallet)
    {
        string newValue = value;
        ValueEffectCollorPackage package = new ValueEffectCollorPackage();

        switch (state)
        {
            case 0: //Normal
                package = (type == EffectType.Damage ? pallet[0] : pallet[1]);
                break;
            case 1: //Critical
                package = pallet[2];
                break;
            case 3: //Bleed
                package = pallet[3];
                break;
            case 4: //Resist
                package = pallet[4];
                break;
        }

        if (content != null)
        {
            content.text.text = newValue;
            content.SetColor(package);
        }
        if (appearTime > 0)
        {
            anim.speed = 1 / appearTime;
            SetActive(true);
        }
    }

    public void SetActive(bool state)
    {
        gameObject.SetActive(state);
    }

    /// <summary>
    /// Schedules Destroy after viewTime seconds. Destroy only deactivates the object, which makes
    /// it free for reuse.
    /// </summary>
    public void DesableFromAnim()
    {
        Invoke("Destroy", viewTime);
    }

    public void Destroy()
    {
        SetActive(false);
    }
}
