using UnityEngine;

public class GameManagerScript : MonoBehaviour
{
    public Sprite dummySprite;

    void Awake()
    {
        @global.GM = this;
    }

    //Plays the clip on a new AudioSource (type is "SE" or "VO")
    public void NormalSoundCreate(AudioClip clip, float volume, string type, int priority, bool loop, float pitch, bool flag1, bool flag2)
    {
        AudioSource source = new GameObject(type).AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.priority = priority;
        source.loop = loop;
        source.pitch = pitch;
        source.Play();
    }
}
