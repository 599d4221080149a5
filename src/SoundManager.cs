/*
 * Keeps one persistent pair of audio sources, for music and for effects, reachable through the
 * static instance; a second copy destroys its own object in Awake.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour

{
    public AudioSource efxSource;
    public AudioSource musicSource;
    public static SoundManager instance = null;
    public float lowPitchRange = 0.95f;
    public float highPitchRange = 1.05f;                
    void Awake()
    {
        if (instance == null)
            instance = this;
        else if (instance != this)
            Destroy(gameObject);
        DontDestroyOnLoad(gameObject);
    }

    public void PlayMusic(AudioClip clip)
    {
        musicSource.clip = clip;
        musicSource.Play();
    }

    public void PlaySingle(AudioClip clip)
    {
        // Replacing the clip stops any effect still playing on efxSource.
        efxSource.clip = clip;
        efxSource.Play();
    }

    public void RandomizeSfx(params AudioClip[] clips)
    {
        // Needs at least one clip. The random pitch stays set on efxSource, so later PlaySingle
        // calls use it too.
        int randomIndex = Random.Range(0, clips.Length);

        float randomPitch = Random.Range(lowPitchRange, highPitchRange);

        efxSource.pitch = randomPitch;

        efxSource.clip = clips[randomIndex];

        efxSource.Play();
    }
}
