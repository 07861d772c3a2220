/*
 * Runs BU event lines end to end on the player's scene. Each test rebuilds the scene, writes its
 * lines to Resources/Test.txt and starts the runner, then steps Host frames itself and checks
 * sprites, colours, transforms, mosaic levels, window state and played sounds. @global and Host
 * are static, so the constructor's rebuild resets the scene objects and the two pause flags, but
 * @global.buRecord carries over between tests. Frames gives a partial run for checking state
 * mid-animation, and RunToEnd requires the event to finish within 3000 frames.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using Xunit;

//Runs event lines through EventCoroutine on the player's scene
public class BUcontrolTests
{
    EventScript eventScr;

    public BUcontrolTests()
    {
        Player.BuildScene(Path.Combine(AppContext.BaseDirectory, "data"));
        // Two tests set these static flags to true, so each test starts with them cleared.
        @global.eventPauseFlag = false;
        @global.pauseFlag = false;
        eventScr = @global.eventScr;
    }

    static void Start(params string[] lines)
    {
        // Resources.Load finds the file as "Test" regardless of its extension. The file is
        // overwritten on each call.
        File.WriteAllLines(Path.Combine(Host.dataPath, "Resources", "Test.txt"), lines);
        // The runner runs up to its first wait at once, so the first line's command object exists
        // before any Step.
        @global.eventScr.EventCoroutine("Test");
    }

    //Steps up to count frames; how many ran before nothing was left to run
    static int Frames(int count)
    {
        // Returns the number of Steps that reported work left. If the event ends during the third
        // Step, the result is 2, because the Step that returns false is not counted.
        int i = 0;
        while (i < count && Host.Step())
        {
            i++;
        }
        return i;
    }

    static void RunToEnd()
    {
        // 3000 frames is about 50 seconds at 60 a second. Reaching the limit means the runner was
        // still waiting.
        Assert.True(Frames(3000) < 3000, "the event never ends");
    }

    SpriteRenderer Sprn(int i)
    {
        return eventScr.BU[i].GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Puts a portrait on directly, opaque white, without running any command.
    /// </summary>
    void Show(int i, string spriteName)
    {
        Sprn(i).sprite = Host.Load<Sprite>("BU/" + spriteName + ".png");
        Sprn(i).color = Color.white;
    }

    static string[] Played(string objName)
    {
        // Sound objects are matched by name: "SE" and "VO" from NormalSoundCreate, "BGM" for the
        // music. Once Play has run, isPlaying stays set.
        return UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.gameObject.name == objName).Select(s => s.clip.name).ToArray();
    }

    [Fact]
    public void RunnerRunsEachLineToItsEndInOrder()
    {
        // The fade-out starts only after AppUp has ended, so slot 0 keeps AppUp's sprite and ends
        // transparent.
        Start("BU,AppUp,0,Alice/Smile,false", "BU,AlphaOut,true,false,false,false");
        RunToEnd();
        Assert.Equal("Smile", Sprn(0).sprite.name);
        Assert.Equal(new Color(1, 1, 1, 0), Sprn(0).color);
    }

    [Fact]
    public void AppUpPopsThePortraitInWithItsSound()
    {
        Start("BU,AppUp,1,Alice/Smile,false");
        // After four frames the scale is still between 0 and 1, so the pop-in is under way.
        Frames(4);
        Assert.True(eventScr.BU[1].transform.localScale.x > 0 && eventScr.BU[1].transform.localScale.x < 1);
        RunToEnd();
        Assert.Equal("Smile", Sprn(1).sprite.name);
        Assert.Equal(new Vector3(1, 1, 1), eventScr.BU[1].transform.localScale);
        Assert.Equal(new Color(0.9f, 0.9f, 1, 0.9f), Sprn(1).color);
        Assert.Equal(new[] { "App" }, Played("SE"));
        // The slot's record keeps the path argument as written.
        Assert.Equal("Alice/Smile", @global.buRecord[1]);
    }

    [Fact]
    public void AppDownShrinksThePortraitAwayWithItsSound()
    {
        // AppDown acts on a portrait that is already shown.
        Show(2, "Bob/Smile");
        Start("BU,AppDown,2,false");
        Frames(4);
        Assert.True(eventScr.BU[2].transform.localScale.x < 1);
        RunToEnd();
        Assert.Equal(new Vector3(1, 1, 1), eventScr.BU[2].transform.localScale);
        // The portrait ends transparent, and its scale is restored to 1 for the next appearance.
        Assert.Equal(0, Sprn(2).color.a);
        Assert.Equal(new[] { "App" }, Played("SE"));
    }

    [Fact]
    public void ChangeFadesOutSwapsAndFadesIn()
    {
        Show(0, "Alice/Smile");
        Start("BU,Change,0,Alice/Angry,false");
        // At frame 20 the old sprite is still on while the alpha drops, so the swap comes after
        // the fade-out.
        Frames(20);
        Assert.True(Sprn(0).color.a < 1 && Sprn(0).sprite.name == "Smile");
        RunToEnd();
        Assert.Equal("Angry", Sprn(0).sprite.name);
        Assert.Equal(Color.white, Sprn(0).color);
        Assert.Equal(eventScr.buPosition[0], eventScr.BU[0].transform.localPosition);
    }

    [Fact]
    public void ChangeMovesByTheOffsetAndPlaysTheEffect()
    {
        // In "Alice/Angry/Shake|10/-5/2" the pose picks the sprite, Shake goes to the Animator,
        // and the offset is added to buPosition: slot 1 at (0, 0, 0) ends at (10, -5, 2).
        Start("BU,Change,1,Alice/Angry/Shake|10/-5/2,false");
        RunToEnd();
        Assert.Equal(eventScr.buPosition[1] + new Vector3(10, -5, 2), eventScr.BU[1].transform.localPosition);
        Assert.Equal("Shake", eventScr.BU[1].GetComponent<Animator>().playingState);
    }

    [Fact]
    public void AllChangeSwapsAllThreeAndSetsTheirX()
    {
        // Three paths for slots 0 to 2, then a flag, then "none", then three x values that go
        // straight into localPosition.x.
        Start("BU,AllChange,Alice/Smile,Bob/Smile,Alice/Angry,false,none,-3,1,5");
        RunToEnd();
        Assert.Equal(new[] { "Smile", "Smile", "Angry" }, Enumerable.Range(0, 3).Select(i => Sprn(i).sprite.name));
        Assert.Equal(new[] { -3f, 1, 5 }, Enumerable.Range(0, 3).Select(i => eventScr.BU[i].transform.localPosition.x));
        Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(1, Sprn(i).color.a));
    }

    [Fact]
    public void AllChangeKeepsNoChangeAndPutsTheDummyForNoneAndEmpty()
    {
        Show(0, "Alice/Smile");
        @global.buRecord[0] = "Alice/Smile";
        // NoChange keeps slot 0's sprite, while "none" and the empty string both put the dummy
        // sprite on. Each slot's record stores the raw argument.
        Start("BU,AllChange,NoChange,none,,false,none");
        RunToEnd();
        Assert.Equal(new[] { "Smile", "Dummy", "Dummy" }, Enumerable.Range(0, 3).Select(i => Sprn(i).sprite.name));
        Assert.Equal(new[] { "Alice/Smile", "none", "" }, @global.buRecord);
    }

    [Fact]
    public void AlphaOutFadesOnlyTheChosenPortraits()
    {
        for (int i = 0; i < 3; i++)
        {
            Show(i, "Bob/Smile");
        }
        // The first three booleans choose slots 0 to 2, so slots 0 and 2 fade out and slot 1 stays
        // opaque.
        Start("BU,AlphaOut,true,false,true,false");
        RunToEnd();
        Assert.Equal(new[] { 0f, 1, 0 }, Enumerable.Range(0, 3).Select(i => Sprn(i).color.a));
    }

    [Fact]
    public void WaitFlagHoldsUntilTheOkKey()
    {
        // With the trailing true the command holds before any sound. After 120 frames the scale
        // has already been set to 0, but nothing has played.
        Start("BU,AppUp,0,Alice/Smile,true");
        Frames(120);
        Assert.Equal(0, eventScr.BU[0].transform.localScale.x);
        Assert.Empty(Played("SE"));
        // The press lands in Input on the next Step, where GetKeyDown sees it for that one frame.
        Host.Press(KeyCode.Return);
        RunToEnd();
        Assert.Equal(new Vector3(1, 1, 1), eventScr.BU[0].transform.localScale);
        Assert.Equal(new[] { "App" }, Played("SE"));
    }

    [Fact]
    public void EventPauseFlagHoldsTheAnimation()
    {
        Show(0, "Alice/Smile");
        // While eventPauseFlag is set, Change makes no progress: after 200 frames the colour and
        // sprite are untouched.
        @global.eventPauseFlag = true;
        Start("BU,Change,0,Alice/Angry,false");
        Frames(200);
        Assert.Equal(Color.white, Sprn(0).color);
        Assert.Equal("Smile", Sprn(0).sprite.name);
        @global.eventPauseFlag = false;
        RunToEnd();
        Assert.Equal("Angry", Sprn(0).sprite.name);
    }

    [Fact]
    public void CutinAlphaChangeCrossFadesToTheNewImageAndMosaic()
    {
        BattleEventScript battleEvent = @global.battleEventObj.GetComponent<BattleEventScript>();
        Start("BU,CutinAlphaChange,Knight,true,false,0.05,2,false");
        Frames(100);
        // During this run the window is hidden and windowViewFlag is false, and the Enter press
        // lets the command finish.
        Assert.False(eventScr.MW[0].activeSelf || eventScr.windowViewFlag);
        Host.Press(KeyCode.Return);
        RunToEnd();
        SpriteRenderer mainSprn = eventScr.BU[3].GetComponent<SpriteRenderer>();
        Assert.Equal("Knight", mainSprn.sprite.name);
        Assert.Equal(Color.white, mainSprn.color);
        // The mosaic sprite is the image name with "_mo" appended, and its level is taken from the
        // argument 2.
        Assert.Equal("Knight_mo", eventScr.buMosaic[3].GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(2, eventScr.buMosaic[3].GetComponent<MosaicSizeScript>().mosaicSizeLevel);
        // The cross-fade helpers end back on the dummy sprite, with the main helper transparent.
        Assert.Equal("Dummy", battleEvent.CutInChangeObj.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(@global.colorTransparent, battleEvent.CutInChangeObj.GetComponent<SpriteRenderer>().color);
        Assert.Equal("Dummy", battleEvent.CutInMosaicChangeObj.GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(eventScr.MW[0].activeSelf && eventScr.windowViewFlag);
    }

    [Fact]
    public void CutinAlphaChangeWithoutMosaicLeavesTheLevelAndTheWindow()
    {
        eventScr.buMosaic[3].GetComponent<MosaicSizeScript>().mosaicSizeLevel = 3;
        // Here the window stays shown on every frame, and the mosaic keeps its dummy sprite and
        // its level 3.
        Start("BU,CutinAlphaChange,Knight,false,false,0.05,0");
        for (int i = 0; i < 40; i++)
        {
            Frames(1);
            Assert.True(eventScr.MW[0].activeSelf);
        }
        RunToEnd();
        Assert.Equal("Knight", eventScr.BU[3].GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("Dummy", eventScr.buMosaic[3].GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(3, eventScr.buMosaic[3].GetComponent<MosaicSizeScript>().mosaicSizeLevel);
    }

    [Fact]
    public void CutinAlphaChangeTakesTheCommonMosaic()
    {
        // The final true still gives Archer a mosaic sprite, Archer_mo.
        Start("BU,CutinAlphaChange,Archer,false,false,0.05,1,true");
        RunToEnd();
        Assert.Equal("Archer", eventScr.BU[3].GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal("Archer_mo", eventScr.buMosaic[3].GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void CreatureChangeFlashesShoutsSwapsMovesAndChangesTheBGM()
    {
        Show(1, "Golem/Stand");
        SpriteRenderer flashSprn = @global.canvas[0].flashSprn;
        // Arguments: slot 1, pose Roar with effect Shake, BGM Battle, shout index 0 at volume 0.8
        // and pitch 1.2, then position 3|1|0.
        Start("BU,CreatureChange,1,Dragon/Roar/Shake,Battle,0,0.8,1.2,3|1|0");
        float flashMax = 0;
        // The flash alpha is sampled each frame until the event ends. It must peak at 1 to three
        // decimals and finish at 0.
        while (Frames(1) == 1)
        {
            flashMax = Math.Max(flashMax, flashSprn.color.a);
        }
        Assert.Equal(1, flashMax, 3);
        Assert.Equal(0, flashSprn.color.a);
        Assert.Equal("Roar", Sprn(1).sprite.name);
        Assert.Equal(new Vector3(3, 1, 0), eventScr.BU[1].transform.localPosition);
        Assert.Equal("Shake", eventScr.BU[1].GetComponent<Animator>().playingState);
        AudioSource shout = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.gameObject.name == "VO");
        Assert.Equal(("Shout0", 0.8f, 1.2f), (shout.clip.name, shout.volume, shout.pitch));
        Assert.Equal(new[] { "Battle" }, Played("BGM"));
    }

    [Fact]
    public void BossCreatureDestroyFadesOutThenStartsTheBGM()
    {
        Show(1, "Golem/Stand");
        Start("BU,BossCreatureDestroy,1,0.05,Victory,1,1,1");
        // While the portrait is still visible no BGM may play; Victory starts only after the fade
        // reaches 0.
        while (Sprn(1).color.a > 0 && Frames(1) == 1)
        {
            Assert.Empty(Played("BGM"));
        }
        RunToEnd();
        Assert.Equal(@global.colorTransparent, Sprn(1).color);
        Assert.Equal(eventScr.buPosition[1], eventScr.BU[1].transform.position);
        Assert.Equal(new[] { "Victory" }, Played("BGM"));
        // The shout comes from the clip at index 1.
        Assert.Equal(new[] { "Shout1" }, Played("VO"));
    }

    [Fact]
    public void CreatureJobsWithoutShoutBGMOrPositionLeaveThemAlone()
    {
        Show(1, "Golem/Stand");
        // An empty BGM, shout index -1 and NoChange leave the music, the voice and the position
        // alone. BossCreatureDestroy with only a fade step plays nothing.
        Start("BU,CreatureChange,1,Dragon/Roar,,-1,1,1,NoChange", "BU,BossCreatureDestroy,1,0.1");
        RunToEnd();
        Assert.Equal("Roar", Sprn(1).sprite.name);
        Assert.Equal(eventScr.buPosition[1], eventScr.BU[1].transform.localPosition);
        Assert.Empty(Played("VO"));
        Assert.Empty(Played("BGM"));
    }

    [Fact]
    public void PauseFlagHoldsTheCreatureFrames()
    {
        Show(1, "Golem/Stand");
        // pauseFlag, not eventPauseFlag, is what holds CreatureChange. The old sprite survives 200
        // frames.
        @global.pauseFlag = true;
        Start("BU,CreatureChange,1,Dragon/Roar");
        Frames(200);
        Assert.Equal("Stand", Sprn(1).sprite.name);
        @global.pauseFlag = false;
        RunToEnd();
        Assert.Equal("Roar", Sprn(1).sprite.name);
    }
}
