// The start: does what a Unity scene and player would. Builds the scene, runs the event file named on the
// command line frame by frame, 60 a second, turns each Enter on standard input into one press of the OK key,
// then prints the scene's state.
using UnityEngine;
using System;
using System.IO;
using System.Threading;

public static class Player
{
    /// <summary>
    /// Counts Enter lines that have been read but not yet turned into key presses. The reader
    /// thread adds to it and the main loop takes from it, so both sides go through Interlocked and
    /// Volatile.
    /// </summary>
    static int enterCount;

    static void Main(string[] args)
    {
        // Without an event name the process exits with code 2 before it builds anything.
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: Player EVENT [DATA_FOLDER]");
            Environment.Exit(2);
        }
        // The data folder defaults to data beside the executable. The scene must exist before the
        // event starts, because the runner reads @global and every load reads Host.dataPath.
        BuildScene(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data"));
        // Each line read counts as one Enter, even an empty one. The thread is a background
        // thread, so a ReadLine still blocked when the loop ends does not keep the process alive.
        new Thread(() => { while (Console.ReadLine() != null) Interlocked.Increment(ref enterCount); }) { IsBackground = true }.Start();
        @global.eventScr.EventCoroutine(args[0]);
        do
        {
            // Only one press is passed on per frame, so three quick Enters become presses in three
            // separate frames and each is seen as its own key-down. The press takes effect in the
            // Step at the end of this pass.
            if (Volatile.Read(ref enterCount) > 0)
            {
                Interlocked.Decrement(ref enterCount);
                Host.Press(KeyCode.Return);
            }
            // 1000 / 60 is 16 by integer division, so frames come slightly faster than 60 a
            // second.
            Thread.Sleep(1000 / 60);
        } while (Host.Step());
        // Step returned false because no coroutine and no pending Start is left, so the event and
        // any BGM load have both ended.
        PrintScene();
    }

    //The scene: every object put into @global by its own Awake, its fields wired
    public static void BuildScene(string dataPath)
    {
        // This is set first because every Host.Load below reads from this folder. A missing file
        // gives null and logs an error.
        Host.dataPath = dataPath;
        // Removes objects left by an earlier build, since the tests rebuild the scene each time.
        // Destroy also drops their pending Starts and coroutines.
        foreach (Transform leftover in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            UnityEngine.Object.Destroy(leftover.gameObject);
        }
        // AddComponent runs Awake at once, so each @global entry is set as soon as its line runs.
        GameManagerScript gm = new GameObject("GameManager").AddComponent<GameManagerScript>();
        gm.dummySprite = Host.Load<Sprite>("BU/Etc/Dummy.png");

        EventScript eventScr = new GameObject("Event").AddComponent<EventScript>();
        eventScr.seApp = Host.Load<AudioClip>("SE/App.wav");
        for (int i = 0; i < 4; i++)
        {
            // Slots 0 to 2 are named BU0 to BU2 and slot 3 is named CutIn. Each gets a mosaic twin
            // named with a Mosaic suffix, for example BU1Mosaic.
            eventScr.BU[i] = new GameObject(i < 3 ? "BU" + i : "CutIn");
            eventScr.BU[i].AddComponent<SpriteRenderer>().sprite = gm.dummySprite;
            eventScr.buMosaic[i] = new GameObject(eventScr.BU[i].name + "Mosaic");
            eventScr.buMosaic[i].AddComponent<SpriteRenderer>().sprite = gm.dummySprite;
            eventScr.buMosaic[i].AddComponent<MosaicSizeScript>();
            if (i < 3)
            {
                // i * 4 - 4 puts the three portraits at x = -4, 0 and 4.
                eventScr.buPosition[i] = new Vector3(i * 4 - 4, 0, 0);
                eventScr.BU[i].transform.localPosition = eventScr.buPosition[i];
                // Only the portraits start transparent and get an Animator. CutIn keeps opaque
                // white and has no Animator.
                eventScr.BU[i].GetComponent<SpriteRenderer>().color = @global.colorTransparent;
                eventScr.BU[i].AddComponent<Animator>();
            }
        }
        // There is a single window, so MWtype has to stay 0.
        eventScr.MW = new GameObject[] { new GameObject("MessageWindow") };

        CanvasScript canvas = new GameObject("Canvas").AddComponent<CanvasScript>();
        canvas.flashSprn = new GameObject("Flash").AddComponent<SpriteRenderer>();
        canvas.flashSprn.color = @global.colorTransparent;

        CommonSoundScript commonSound = new GameObject("CommonSound").AddComponent<CommonSoundScript>();
        // Shout indexes 0 and 1 pick these two clips.
        commonSound.voCreatureShout = new AudioClip[] { Host.Load<AudioClip>("VO/Shout0.wav"), Host.Load<AudioClip>("VO/Shout1.wav") };

        GameObject bgm = new GameObject("BGM");
        bgm.AddComponent<AudioSource>();
        bgm.AddComponent<BGMScript>();

        BattleEventScript battleEvent = new GameObject("BattleEvent").AddComponent<BattleEventScript>();
        // CutInAdd turns this into the prefix "Sample/".
        battleEvent.cutInFolder = "Sample";
        battleEvent.CutInChangeObj = new GameObject("CutInChange");
        // The cross-fade object starts invisible, while its mosaic twin keeps the default white.
        battleEvent.CutInChangeObj.AddComponent<SpriteRenderer>().color = @global.colorTransparent;
        battleEvent.CutInMosaicChangeObj = new GameObject("CutInMosaicChange");
        battleEvent.CutInMosaicChangeObj.AddComponent<SpriteRenderer>();
        battleEvent.CutInMosaicChangeObj.AddComponent<MosaicSizeScript>();
    }

    static void PrintScene()
    {
        // Prints one line per slot with the sprite name or none, colour, position, scale and
        // mosaic level. An effect is added only when an Animator has played a state, which CutIn
        // never can.
        EventScript eventScr = @global.eventScr;
        for (int i = 0; i < 4; i++)
        {
            SpriteRenderer sprn = eventScr.BU[i].GetComponent<SpriteRenderer>();
            Animator animator = eventScr.BU[i].GetComponent<Animator>();
            Console.WriteLine(eventScr.BU[i].name + ": sprite " + (sprn.sprite == null ? "none" : sprn.sprite.name) + ", color " + sprn.color
                + ", position " + eventScr.BU[i].transform.localPosition + ", scale " + eventScr.BU[i].transform.localScale
                + ", mosaic level " + eventScr.buMosaic[i].GetComponent<MosaicSizeScript>().mosaicSizeLevel
                + (animator != null && animator.playingState != null ? ", effect " + animator.playingState : ""));
        }
        Console.WriteLine("window: " + (eventScr.MW[eventScr.MWtype].activeSelf ? "shown" : "hidden"));
        // Lists every AudioSource whose isPlaying is set, with its object name, its clip and
        // whether it loops.
        foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
        {
            if (source.isPlaying)
            {
                Console.WriteLine("played on " + source.gameObject.name + ": " + source.clip.name + (source.loop ? ", looping" : ""));
            }
        }
    }
}
