/*
 * Names the audio source that plays a sound id, and the group of that source.
 */
using System;

[Serializable]
public class SoundReference
{
    public int id;
    public string source;
    public SoundType type;
}
