/*
 * Base component for pooled visual effects. It holds three sound lists played at enable, behaviour
 * and disable moments, and DisableFx hides the object, moves it under the effect manager and hands
 * it back to that manager's pool. FxStaticContentSound plays one id picked at random from its
 * list, using its behaviour value.
 */
using System.Collections.Generic;
using UnityEngine;

public class FxContent : MonoBehaviour
{
    [Header("Fx_Content")]
    public int Id;

    [Header("Fx_Sound")]
    public List<FxStaticContentSound> enableSounds = new List<FxStaticContentSound>();
    public List<FxStaticContentSound> behaviourSounds = new List<FxStaticContentSound>();
    public List<FxStaticContentSound> disableSounds = new List<FxStaticContentSound>();

    public void EnableSound()
    {
        foreach(FxStaticContentSound sound in enableSounds)
        {
            sound.Call();
        }
    }

    public void BehaviourSound()
    {
        foreach(FxStaticContentSound sound in behaviourSounds)
        {
            sound.Call();
        }
    }

    public void DisableSound()
    {
        foreach(FxStaticContentSound sound in disableSounds)
        {
            sound.Call();
        }
    }

    public void DisableFx()
    {
        gameObject.SetActive(false);
        transform.parent = FxManager.Instance.transform;

        FxManager.Instance.AddPoolContent(this);
    }

    private void OnDestroy()
    {
    }
}

[System.Serializable]
public struct FxStaticContentSound
{
    public List<int> soundId;
    public int soundBehaviour;

    public void Call()
    {
        // An empty id list plays nothing; otherwise the int Random.Range picks an index from 0 to
        // Count-1.
        if(soundId.Count == 0)
        {
            return;
        }
        
        SoundController.CallSound(soundBehaviour, soundId[Random.Range(0, soundId.Count)]);
    }
}
