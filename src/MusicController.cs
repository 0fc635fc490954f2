using UnityEngine;

public class MusicController : MonoBehaviour
{
    public static MusicController Instance { get; private set; }

    public AudioClip[] effects;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Plays the effect of that name looped on this object's AudioSource.
    /// </summary>
    public void PlayEffectByNameLooped(string name)
    {
        foreach (var effect in effects)
        {
            if (effect.name == name)
            {
                audio.clip = effect;
                audio.loop = true;
                audio.Play();
                return;
            }
        }
    }

    public void StopPlaying()
    {
        audio.Stop();
    }
}
