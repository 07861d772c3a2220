/*
 * Holds the full-screen flash image and registers itself as @global.canvas[0]. FlashEffect starts
 * a coroutine that raises the image's alpha frame by frame up to 1, holds it there for holdFrames
 * frames, lowers it to 0, then restores the starting colour.
 */
using UnityEngine;
using System.Collections;

public class CanvasScript : MonoBehaviour
{
    //Full-screen image for the flash
    public SpriteRenderer flashSprn;

    void Awake()
    {
        @global.canvas[0] = this;
    }

    //The screen flashes in the colour: alpha up by upAlpha, held holdFrames, down by downAlpha
    public void FlashEffect(float r, float g, float b, float upAlpha, float downAlpha, int holdFrames, float value1, float value2, bool flag)
    {
        StartCoroutine(Flash(new Color(r, g, b, 0), upAlpha, downAlpha, holdFrames));
    }

    IEnumerator Flash(Color flashColor, float upAlpha, float downAlpha, int holdFrames)
    {
        flashSprn.color = flashColor;
        // With upAlpha 0.3 the alpha reads 0.3, 0.6, 0.9 and 1.2 over four frames, and the line
        // after the loop clamps the overshoot to exactly 1.
        while (flashSprn.color.a < 1)
        {
            flashSprn.color += new Color(0, 0, 0, upAlpha);
            yield return null;
        }
        flashSprn.color = new Color(flashColor.r, flashColor.g, flashColor.b, 1);
        for (int i = 0; i < holdFrames; i++)
        {
            yield return null;
        }
        while (flashSprn.color.a > 0)
        {
            flashSprn.color -= new Color(0, 0, 0, downAlpha);
            yield return null;
        }
        flashSprn.color = flashColor;
    }
}
