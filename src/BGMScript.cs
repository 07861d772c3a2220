/*
 * Registers itself in @global.bGM on Awake. PlayBGM starts a coroutine that asks Addressables for
 * "BGM/<name>.wav", waits until the handle is done, then puts the clip on this object's
 * AudioSource and plays it looping.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class BGMScript : MonoBehaviour
{
    void Awake()
    {
        @global.bGM = this;
    }

    //Loads the BGM and plays it looping
    public void PlayBGM(string bgmName)
    {
        StartCoroutine(BGMLoad(bgmName));
    }

    IEnumerator BGMLoad(string bgmName)
    {
        AsyncOperationHandle<AudioClip> bgmAddressa = Addressables.LoadAssetAsync<AudioClip>("BGM/" + bgmName + ".wav");
        yield return new WaitUntil(() => bgmAddressa.IsDone);
        // This needs an AudioSource on the same object, as BuildScene adds before this script.
        AudioSource source = GetComponent<AudioSource>();
        source.clip = bgmAddressa.Result;
        source.loop = true;
        source.Play();
    }
}
