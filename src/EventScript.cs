using UnityEngine;
using System.Collections;

public class EventScript : MonoBehaviour
{
    //Portraits 0 to 2 and the main cut-in 3, with their mosaics
    public GameObject[] BU = new GameObject[4];
    public GameObject[] buMosaic = new GameObject[4];
    public Vector3[] buPosition = new Vector3[3];
    //Message windows
    public GameObject[] MW;
    public int MWtype;
    public bool windowViewFlag = true;
    //Handed on to each BU command
    public AudioClip seApp;

    void Awake()
    {
        @global.eventScr = this;
    }

    public void BUSpriteSet(int num, Sprite sprite)
    {
        BU[num].GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public void BUEffect(int num, string effectName)
    {
        BU[num].GetComponent<Animator>().Play(effectName);
    }

    //Runs the event file: each line's command runs to its MyEnd before the next line starts
    public void EventCoroutine(string eventName)
    {
        StartCoroutine(EventRun(eventName));
    }

    IEnumerator EventRun(string eventName)
    {
        TextAsset eventText = Resources.Load<TextAsset>(eventName);
        foreach (string eventLine in eventText.text.Split('\n'))
        {
            string line = eventLine.Trim();
            if (line.Split(',')[0] != "BU")
            {
                if (line != "")
                {
                    Debug.LogError("Unknown event line: " + line);
                }
                continue;
            }
            BUcontrolScript lineScr = new GameObject(line).AddComponent<BUcontrolScript>();
            lineScr.line = line;
            lineScr.seApp = seApp;
            yield return new WaitUntil(() => lineScr.lineEndFlag);
        }
    }
}
