using UnityEngine;

public class BattleEventScript : MonoBehaviour
{
    //The cut-in folder of the battle in progress
    public string cutInFolder;
    //The cut-in the main image cross-fades to, and its mosaic
    public GameObject CutInChangeObj;
    public GameObject CutInMosaicChangeObj;

    void Awake()
    {
        @global.battleEventObj = gameObject;
    }

    public string CutInAdd()
    {
        return cutInFolder + "/";
    }
}
