using UnityEngine;

public class EventLineScript : MonoBehaviour
{
    public string[] arg;
    public int stepFlag;
    public int stepCount;
    //The line this command runs, handed on by EventScript
    public string line;
    public bool lineEndFlag;

    //Takes the arguments from the line
    public void CommonStart()
    {
        arg = line.Split(',');
    }

    //The OK button pushed this frame, or Ctrl held
    public bool ButtonSkip()
    {
        return globalKey.OkButtonPush() || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    //The line is over: the runner goes on
    public void MyEnd()
    {
        lineEndFlag = true;
        Destroy(gameObject);
    }
}
