using UnityEngine;

public class globalKey
{
    //True in the frame the OK key (Enter) goes down
    public static bool OkButtonPush()
    {
        return Input.GetKeyDown(KeyCode.Return);
    }
}
