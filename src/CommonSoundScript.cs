/*
 * Holds the creature shout voice clips and registers itself as @global.commonSound in Awake.
 */
using UnityEngine;

public class CommonSoundScript : MonoBehaviour
{
    public AudioClip[] voCreatureShout;

    void Awake()
    {
        @global.commonSound = this;
    }
}
