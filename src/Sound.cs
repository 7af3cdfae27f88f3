/*
 * Inspector-editable settings for one named sound: clip, volume 0–1, pitch 0.1–3, loop flag and a
 * hidden AudioSource slot.
 */
using System;
using UnityEngine;

[Serializable]
public class Sound
{
    public string name;
    [HideInInspector]
    public AudioSource audioSource;
    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume;
    [Range(.1f, 3f)]
    public float pitch;

    public bool loop;
}
