using UnityEngine;
using System.Globalization;

public static class @global
{
    public static EventScript eventScr;
    public static GameManagerScript GM;
    public static CanvasScript[] canvas = new CanvasScript[1];
    public static CommonSoundScript commonSound;
    public static BGMScript bGM;
    public static GameObject battleEventObj;
    //The last portrait of each slot
    public static string[] buRecord = new string[3];
    public static bool eventPauseFlag;
    public static bool pauseFlag;
    public static bool debugFlag;
    public static Color colorTransparent = new Color(1, 1, 1, 0);

    //Only in debug mode the portrait is read from Resources
    public static Sprite DebugResourceSpriteLoad(string path)
    {
        return debugFlag ? Resources.Load<Sprite>(path) : null;
    }

    public static float StringFloatChange(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    //True when array has a non-empty item at i (a, b and c count as empty)
    public static bool ArrayVariableChk(int i, string[] array, string a, string b, string c)
    {
        return i < array.Length && array[i] != "" && array[i] != a && array[i] != b && array[i] != c;
    }
}
