/*
 * Stores the mosaic level that MosaicSizeLevelChange sets, overwriting it without any range check.
 */
using UnityEngine;

public class MosaicSizeScript : MonoBehaviour
{
    //0 = no mosaic
    public int mosaicSizeLevel;

    public void MosaicSizeLevelChange(int level)
    {
        mosaicSizeLevel = level;
    }
}
