/*
 * A single sound player: other code calls SFXManager.instance.PlayCrunch, PlayDeath or PlayTurn,
 * and each plays its clip once on the shared AudioSource, so overlapping effects don't cut each
 * other off.
 */
using UnityEngine;

public class SFXManager : MonoBehaviour
{
    public static SFXManager instance;
    public AudioSource audioSource;
    public AudioClip crunchSfx;
    public AudioClip deathSfx;
    public AudioClip turnSfx;

    void Awake()
    {
        instance = this;
    }

    public void PlayCrunch()
    {
        this.audioSource.PlayOneShot(this.crunchSfx);
    }

    public void PlayDeath()
    {
        this.audioSource.PlayOneShot(this.deathSfx);
    }

    public void PlayTurn()
    {
        this.audioSource.PlayOneShot(this.turnSfx);
    }
}
