/*
 * Runs one portrait event step chosen by name. Start caches the renderers of portrait slots 0 to 2
 * from @global.eventScr, calls CommonStart, and then starts the coroutine whose name is in arg[1].
 * Each coroutine reads its parameters from arg by position, animates alpha, scale or position
 * frame by frame, and calls MyEnd once its loop finishes. Most sprite loads first try a debug load
 * (@global.DebugResourceSpriteLoad, or Resources.Load under @global.debugFlag) and otherwise use
 * Addressables, applying the sprite only once the handle reports IsDone. stepFlag works as the
 * phase counter in most loops, with -1 meaning hold until ButtonSkip, and the portrait-replacing
 * coroutines record the requested string in @global.buRecord.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// arg, stepFlag, stepCount, CommonStart, ButtonSkip and MyEnd are used here without being
/// declared, so they come from EventLineScript.
/// </summary>
public class BUcontrolScript : EventLineScript
{
    /// <summary>
    /// Played when AppUp or AppDown begins its animation: at once, or on the skip press when the
    /// arg asks to wait.
    /// </summary>
    public AudioClip seApp;

    /// <summary>
    /// Slots 0 to 2 only; the cut-in slot BU[3] is read directly in CutinAlphaChange, so coroutines
    /// that index these arrays accept slot numbers 0 to 2.
    /// </summary>
    GameObject[] buObj;
    SpriteRenderer[] buSprn;
    /// <summary>
    /// Only element 0 is used: it holds the slot index parsed from arg[2].
    /// </summary>
    int[] buNum;

    // Use this for initialization
    void Start()
    {
        // The arrays are filled before the coroutine starts because each coroutine indexes them as
        // soon as it runs.
        buNum = new int[3];
        buObj = new GameObject[3];
        buSprn = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            buObj[i] = @global.eventScr.BU[i];
            buSprn[i] = @global.eventScr.BU[i].GetComponent<SpriteRenderer>();
        }
        CommonStart();
        // StartCoroutine with a string looks up a coroutine method of that name on this component,
        // so arg[1] must be exactly one of the IEnumerator names below, e.g. "AllChange".
        StartCoroutine(arg[1]);
    }

    /// <summary>
    /// Fades one slot out, swaps in a new sprite once it has loaded, then fades back in. arg[2] is
    /// the slot, arg[3] is "folder/name[/effect][|x/y/z]", arg[4] "true" waits for skip first, and
    /// an optional arg[5] is passed to EventCoroutine on the swap frame.
    /// </summary>
    IEnumerator Change()
    {

        buNum[0] = int.Parse(arg[2]);
        // At 0.025 per frame, alpha goes from 1 to 0 in about 40 frames. A skip raises this to
        // 0.25 (about 4 frames), and the faster step also holds for the fade-in.
        float minusAlpha = 0.025f;
        // -1 holds until ButtonSkip; 0 is fade-out and swap, 1 is fade-in, and 2 ends the loop.
        stepFlag = arg[4] == "true" ? -1 : 0;
        //直前の立ち絵を記録
        @global.buRecord[buNum[0]] = arg[3];
        // For "Ch/Face/Glow|10/-5/0", changeBuNum is ["Ch/Face/Glow","10/-5/0"] and changeBuName
        // is ["Ch","Face","Glow"]; the part before '|' needs at least two '/'-separated parts.
        string[] changeBuNum = arg[3].Split('|');
        string[] changeBuName = changeBuNum[0].Split('/');
        //Addressを使用し、指定された立ち絵を呼び出す
        string pathName = "BU/" + changeBuName[0] + "/" + changeBuName[1];
        Sprite buResources = @global.DebugResourceSpriteLoad(pathName);
        // The handle is first given a Dummy load and is replaced by the real path only when the
        // debug load returned null; when the debug sprite exists, that sprite is the one applied.
        AsyncOperationHandle<Sprite> buAddressa = Addressables.LoadAssetAsync<Sprite>("BU/Etc/Dummy.png");
        if (buResources == null)
        {
            buAddressa  = Addressables.LoadAssetAsync<Sprite>(pathName + ".png");
        }

        while (true)
        {
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;

            //いったんスキップ判定を追加
            if (ButtonSkip() && stepFlag >= 0)
            {
                // Not applied while stepFlag is -1, so the press that releases the wait does not
                // also speed up the fade.
                minusAlpha = 0.25f;
            }
            //フラグが-1のときはスキップボタンで次のフラグへ移行
            if (stepFlag == -1)
            {
                if (ButtonSkip())
                {
                    stepFlag = 0;
                    minusAlpha = 0.025f;
                }
            }
            else if (stepFlag == 0)
            {
                //画像を透明にしていく
                buSprn[buNum[0]].color -= new Color(0, 0, 0, minusAlpha);
                // After alpha reaches 0, step 0 repeats each frame, clamping alpha back to 0,
                // until the load is done. A slow load therefore keeps the slot invisible instead
                // of fading the old sprite back in.
                if (buSprn[buNum[0]].color.a  <= 0)
                {
                    //再びアルファ値をゼロにして次へ  Addressableではこの位置でロードがとれているか判断する
                    buSprn[buNum[0]].color = new Color(buSprn[buNum[0]].color.r, buSprn[buNum[0]].color.g, buSprn[buNum[0]].color.b, 0);
                    // Checked even when the debug sprite is used; in that case the Dummy load is
                    // the one that must finish.
                    if (buAddressa.IsDone)
                    {
                        if (buResources == null)
                        {
                            @global.eventScr.BUSpriteSet(buNum[0], buAddressa.Result);
                        }
                        else
                        {
                            @global.eventScr.BUSpriteSet(buNum[0], buResources);
                        }
                        //エフェクト名の部分が設定されていたら名前取得
                        if (changeBuName.Length > 2)
                        {
                            @global.eventScr.BUEffect(buNum[0], changeBuName[2]);
                        }
                        //「|」の後に整数が設定されていたら差し替え立ち絵の位置修正
                        if (changeBuNum.Length >= 2)
                        {
                            // The '|' part must hold three integers "x/y/z", used as an offset
                            // from the slot's buPosition, not as an absolute position; "10/-5/0"
                            // places it at buPosition + (10, -5, 0).
                            string[] buChangePosition = changeBuNum[1].Split('/');
                            @global.eventScr.BU[buNum[0]].transform.localPosition = @global.eventScr.buPosition[buNum[0]] + new Vector3(int.Parse(buChangePosition[0]), int.Parse(buChangePosition[1]), int.Parse(buChangePosition[2]));
                        }
                        //立ち絵差し替え時の処理メソッド
                        if (arg.Length > 5)
                        {
                            // Started on the swap frame, before the fade-in has begun.
                            @global.eventScr.EventCoroutine(arg[5]);
                        }
                        // Fade-in starts only here, so without IsDone the step stays at 0.
                        stepFlag++;
                    }
                }

            }else if(stepFlag == 1)
            {
                //画像を不透明に戻していく
                buSprn[buNum[0]].color += new Color(0, 0, 0, minusAlpha);
                if (buSprn[buNum[0]].color.a  >= 1)
                {
                    // Overshoot above 1 is replaced by exactly 1 before the loop ends.
                    buSprn[buNum[0]].color = new Color(buSprn[buNum[0]].color.r, buSprn[buNum[0]].color.g, buSprn[buNum[0]].color.b, 1);
                    //次のフラグで終了
                    stepFlag = 2;
                }
            }
            if (stepFlag >= 2)
            {
                break;
            }
        }
        MyEnd();
    }

    /// <summary>
    /// Cross-fades the cut-in slot BU[3] to a new image through the battle event's change objects,
    /// then moves the new sprite into slot 3. arg[2] is the image name, arg[3] "true" hides the
    /// message window and waits for OK or Ctrl, arg[5] is the alpha step, arg[6] is the mosaic
    /// level (0 or less means none), and arg[7] "true" takes the mosaic image from CutIn/Common.
    /// </summary>
    IEnumerator CutinAlphaChange()
    {

        bool endFlg = false;
        int colStep = 0;
        bool noMosaic = false;
        stepFlag = arg[4] == "true" ? -1 : 0;

        Color aColor;
        if (arg.Length < 6)
        {
            // With no arg[5], alpha moves 0.01 per frame, about 100 frames to empty the main
            // image; Ctrl later replaces this with 0.2 (about 5 frames).
            aColor = new Color(0, 0, 0, 0.01f);
        }
        else
        {
            aColor = new Color(0, 0, 0, @global.StringFloatChange(arg[5]));
        }
        
        BattleEventScript thisBattleEventScript = @global.battleEventObj.GetComponent<BattleEventScript>();
        string pathName = "CutIn/" + thisBattleEventScript.CutInAdd() + arg[2];
        // The mosaic path is the main path with "_mo" appended, unless arg[7] redirects it below.
        string pathName_mo = pathName + "_mo";

        //arg[7]が「true」ならCommonのモザイク画像を使用
        if (arg.Length > 7 && arg[7] == "true")
        {
            pathName_mo = "CutIn/Common/" + arg[2] + "_mo";
        }

        // The main renderers are slot 3 and its mosaic; the ch renderers are the battle event's
        // change objects, which hold the incoming image during the cross-fade.
        SpriteRenderer mainSpren = @global.eventScr.BU[3].GetComponent<SpriteRenderer>();
        SpriteRenderer chSpren = thisBattleEventScript.CutInChangeObj.GetComponent<SpriteRenderer>();
        SpriteRenderer mainSpren_mo = @global.eventScr.buMosaic[3].GetComponent<SpriteRenderer>();
        SpriteRenderer chSpren_mo = thisBattleEventScript.CutInMosaicChangeObj.GetComponent<SpriteRenderer>();

        //モザイクレベル変更
        if (arg.Length > 6)
        {
            // A positive level is applied to the change mosaic. A level of 0 or less sets
            // noMosaic, which later gives the change mosaic the dummy sprite instead of loading
            // one. Without arg[6], the change mosaic copies slot 3's current level.
            if (int.Parse(arg[6]) > 0)
            {
                thisBattleEventScript.CutInMosaicChangeObj.GetComponent<MosaicSizeScript>().MosaicSizeLevelChange(int.Parse(arg[6]));
            }
            else
            {
                noMosaic = true;
            }
        }
        else
        {
            //無しならば主画像のモザイクサイズにあわせて変更する
            thisBattleEventScript.CutInMosaicChangeObj.GetComponent<MosaicSizeScript>().MosaicSizeLevelChange(@global.eventScr.buMosaic[3].GetComponent<MosaicSizeScript>().mosaicSizeLevel);
        }

        //差し替え先の画像を空にする
        chSpren.sprite = null;
        // chSpren.sprite was cleared just above, so the null test in step 0 skips the Addressables
        // load only when the debug Resources.Load actually found the image.
        while (true)
        {
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;
            // Step 0 runs once. It loads both images, waiting inside this iteration with
            // WaitUntil, and hides the window before step 1 begins on the next frame.
            if (colStep == 0)
            {

                //開発環境でのみ、同期読み込みを試してみる
                if (@global.debugFlag == true)
                {
                    chSpren.sprite = Resources.Load<Sprite>(pathName);
                    chSpren_mo.sprite = Resources.Load<Sprite>(pathName_mo);
                    // Only the main sprite decides success here; the mosaic keeps whatever
                    // Resources.Load returned.
                    if (chSpren.sprite != null)
                    {
                        colStep = 1;
                    }
                }

                //読み込み成功してなければアドレス読み込み
                if (chSpren.sprite == null)
                {
                    // The main load starts before the wait on the mosaic, so both loads run
                    // together.
                    AsyncOperationHandle<Sprite> sprBG = Addressables.LoadAssetAsync<Sprite>(pathName + ".png");
                    //モザイク立ち絵
                    if (noMosaic == false)
                    {
                        AsyncOperationHandle<Sprite> sprBG_mo = Addressables.LoadAssetAsync<Sprite>(pathName_mo + ".png");
                        yield return new WaitUntil(() => sprBG_mo.IsDone);
                        chSpren_mo.sprite = sprBG_mo.Result;
                    }
                    else
                    {
                        chSpren_mo.sprite = @global.GM.dummySprite;
                    }

                    //アドレス立ち絵
                    yield return new WaitUntil(() => sprBG.IsDone);

                    //立ち絵を更新
                    chSpren.sprite = sprBG.Result;

                    //次段階へ
                    colStep = 1;
                }

                //メッセージウィンドウを非表示
                if (arg[3] == "true")
                {
                    // Step 3 re-enables MW at the MWtype read at that later time.
                    @global.eventScr.windowViewFlag = false;
                    @global.eventScr.MW[@global.eventScr.MWtype].SetActive(false);
                }
            }

            //元画像を薄くしながら差し替え先の画像を濃くする
            else if (colStep == 1)
            {
                //ctrlが押されたら早く切り替える
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    // aColor is not reset afterwards, so once Ctrl is seen the faster step holds
                    // for the rest of the fade.
                    aColor = new Color(0, 0, 0, 0.2f);
                }

                // The added Color has zero RGB, so only alpha changes: main loses exactly what the
                // change image gains each frame.
                mainSpren.color -= aColor;
                chSpren.color += aColor;

                //元画像が消えたら画像を置き替えて次のステップへ
                if (mainSpren.color.a <= 0)
                {
                    colStep = 2;
                    // The main renderer takes the new sprites while its alpha is 0 or below, so
                    // the swap is not visible. It stays there until step 3 sets it to white.
                    mainSpren.sprite = chSpren.sprite;
                    mainSpren_mo.sprite = chSpren_mo.sprite;

                }
            }

            //決定ボタンかctrlで終了へ
            else if (colStep == 2)
            {
                // When arg[3] is not "true", the window was never hidden, so this moves on at once
                // without waiting for input.
                if (globalKey.OkButtonPush() || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || arg[3] != "true")
                {
                    colStep = 3;
                }
            }

            else if (colStep == 3)
            {
                // The loop breaks at the end of this same iteration.
                endFlg = true;

                //差し替え用の画像を戻す
                chSpren.sprite = @global.GM.dummySprite;
                chSpren_mo.sprite = @global.GM.dummySprite;
                chSpren.color = @global.colorTransparent;
                mainSpren.color = Color.white;

                //モザイクレベル変更
                if (arg.Length > 6 && int.Parse(arg[6]) > 0)
                {
                    // Only a positive arg[6] changes slot 3's mosaic level; otherwise slot 3 keeps
                    // its level, which the change mosaic copied at the start.
                    @global.eventScr.buMosaic[3].GetComponent<MosaicSizeScript>().MosaicSizeLevelChange(int.Parse(arg[6]));
                }


                //メッセージウィンドウを再表示
                if (arg[3] == "true")
                {
                    @global.eventScr.windowViewFlag = true;
                    @global.eventScr.MW[@global.eventScr.MWtype].SetActive(true);
                }
            }

            if (endFlg) { break;}
        }
        MyEnd();
    }

    /// <summary>
    /// Fades any of slots 0 to 2 out together. arg[2], arg[3] and arg[4] equal to "true" pick slots
    /// 0, 1 and 2, and arg[5] "true" waits for ButtonSkip first. The slots are left at alpha 0.
    /// </summary>
    IEnumerator AlphaOut()
    {
        float minusAlpha = 0.025f;
        // One shared alpha for all chosen slots, starting at 1 whatever their current alpha. Each
        // write also forces RGB to white.
        float colorNum = 1;
        int stepCount = 0;
        stepFlag = arg[5] == "true" ? -1 : 0;
        while (true)
        {
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;

            stepCount++;
            //いったんスキップ判定を追加
            if (ButtonSkip() && stepCount > 1)
            {
                // stepCount counts loop frames, so a skip on the first frame does not speed up the
                // fade. Later, a press switches to 0.25, about 4 frames from 1 to 0 instead of 40.
                minusAlpha = 0.25f;
            }
            //フラグが-1のときはスキップボタンで次のフラグへ移行
            if (stepFlag == -1)
            {
                if (ButtonSkip())
                {
                    stepFlag = 0;
                    minusAlpha = 0.025f;
                }
            }
            else if (stepFlag == 0)
            {
                colorNum -= minusAlpha;
                // Clamped so that the last frame writes exactly 0.
                colorNum = colorNum < 0 ? 0 : colorNum;
                if (arg[2] == "true")
                {
                    buSprn[0].color = new Color(1, 1, 1, colorNum);
                }
                if (arg[3] == "true")
                {
                    buSprn[1].color = new Color(1, 1, 1, colorNum);
                }
                if (arg[4] == "true")
                {
                    buSprn[2].color = new Color(1, 1, 1, colorNum);
                }
                if (colorNum  <= 0)
                {
                    stepFlag++;
                }
            }
            if (stepFlag >= 1)
            {
                break;
            }
        }
        MyEnd();
    }

    /// <summary>
    /// Replaces slots 0 to 2 at once: fade out, wait for the loads, apply, fade in. arg[2] to
    /// arg[4] give each slot's "folder/name": "NoChange" leaves that slot alone, and "" or "none"
    /// loads BU/Etc/Dummy. arg[5] "true" waits for skip; optional args are arg[6] (event), arg[7]
    /// to arg[9] (x positions) and arg[10] (fade step).
    /// </summary>
    IEnumerator AllChange()
    {

        float minusAlpha = 0.025f;
        if (arg.Length > 10)
        {
            // A custom step replaces 0.025; for example, 0.05 halves the fade to about 20 frames.
            minusAlpha = float.Parse(arg[10]);
        }
        stepFlag = arg[5] == "true" ? -1 : 0;
        int stepCount = 0;
        // Slot number of the first of arg[2..4] that is not "NoChange". For
        // ["NoChange","A/B","NoChange"], FindIndex returns 3, so fadeNum is 1; if all three are
        // "NoChange", FindIndex returns -1 and fadeNum is -3.
        int fadeNum = System.Array.FindIndex(arg, 2, 3, a => a != "NoChange") - 2;

        //画像の配列
        Sprite[] buResources = new Sprite[3];
        string[][] changeBuNum = new string[3][];
        string[] changeBuName = new string[3];
        //Addressを使用し、指定された立ち絵を呼び出す
        for (int i = 0; i < 3; i++)
        {
            //stringの長さが０じゃない=アドレスが設定されていたら
            if (arg[2 + i] != "" && arg[2 + i] != "none" && arg[2 + i] != "NoChange")
            {
                changeBuNum[i] = arg[2 + i].Split('/');
            }
            else
            {
                // A blank or "none" slot gets the path BU/Etc/Dummy, so the dummy sprite is loaded
                // and applied to it.
                changeBuNum[i] = "Etc/Dummy/0".Split('/');
            }
            changeBuName[i] = "BU/" + changeBuNum[i][0] + "/" + changeBuNum[i][1];

            //直前の立ち絵を記録、NoChangeのものは変えない
            if (arg[2 + i] != "NoChange")
            {
                // "" and "none" are recorded as given; only "NoChange" keeps the previous record.
                @global.buRecord[i] = arg[2 + i];
            }
        }
        //デバッグ用の画像が読み込めたものはAddressableで読み込まない
        for (int i = 0; i < 3; i++)
        {
            buResources[i] = @global.DebugResourceSpriteLoad(changeBuName[i]);
        }
        // Every handle starts as a Dummy load, so all three can be tested with IsDone in step 1,
        // even for NoChange slots or slots served by a debug sprite.
        AsyncOperationHandle<Sprite> buAddressa_a = Addressables.LoadAssetAsync<Sprite>("BU/Etc/Dummy.png");
        AsyncOperationHandle<Sprite> buAddressa_b = Addressables.LoadAssetAsync<Sprite>("BU/Etc/Dummy.png");
        AsyncOperationHandle<Sprite> buAddressa_c = Addressables.LoadAssetAsync<Sprite>("BU/Etc/Dummy.png");
        if (buResources[0] == null && arg[2] != "NoChange")
        {
            buAddressa_a = Addressables.LoadAssetAsync<Sprite>(changeBuName[0] + ".png");
        }
        if (buResources[1] == null && arg[3] != "NoChange")
        {
            buAddressa_b = Addressables.LoadAssetAsync<Sprite>(changeBuName[1] + ".png");
        }
        if (buResources[2] == null && arg[4] != "NoChange")
        {
            buAddressa_c = Addressables.LoadAssetAsync<Sprite>(changeBuName[2] + ".png");
        }
        //arg[6]にイベントが設定されていれば実行
        if (arg.Length > 6)
        {
            if (arg[6] != "none")
            {
                // Started before the fade loop, so the event runs alongside it.
                @global.eventScr.EventCoroutine(arg[6]);
            }
        }
        while (true)
        {
            //一時停止中は止める
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;

            stepCount++;
            //いったんスキップ判定を追加
            if (ButtonSkip() && stepCount > 2)
            {
                // Skip presses in the first two loop frames do not speed up the fade. A later
                // press sets 0.25, replacing even a custom arg[10] step.
                minusAlpha = 0.25f;
            }
            //フラグが-1のときはスキップボタンで次のフラグへ移行
            if (stepFlag == -1)
            {
                if (ButtonSkip())
                {
                    stepFlag = 0;
                    // Release from the wait sets the step to 0.025, not to arg[10].
                    minusAlpha = 0.025f;
                }
            }
            else if (stepFlag == 0)
            {
                //画像を透明にしていく
                for (int i = 0; i < 3; i++)
                {
                    if (arg[2 + i] != "NoChange")
                    {
                        // NoChange slots keep their alpha during the fade-out.
                        buSprn[i].color -= new Color(0, 0, 0, minusAlpha);
                    }
                }
                // The first portrait that fades decides when the fade-out is finished; when none
                // fades, it is finished at once.
                if (fadeNum < 0 || buSprn[fadeNum].color.a  <= 0)
                {
                    stepFlag++;
                    //再びアルファ値をゼロにして次へ
                    for (int i = 0; i < 3; i++)
                    {
                        if (arg[2 + i] != "NoChange")
                        {
                            // A slot that still had alpha left when the fadeNum slot reached 0 is
                            // forced to 0 here as well.
                            buSprn[i].color = new Color(buSprn[i].color.r, buSprn[i].color.g, buSprn[i].color.b, 0);
                        }
                    }

                }
            }
            else if (stepFlag == 1)
            {

                //Addressable画像の読み込みが終わったら次へ
                if (buAddressa_a.IsDone && buAddressa_b.IsDone && buAddressa_c.IsDone)
                {
                    //新しい画像を適用
                    if (arg[2] != "NoChange")
                    {
                        // Step 1 repeats each frame, with the changed slots at alpha 0, until all
                        // three handles are done. A debug sprite takes priority over the handle's
                        // result.
                        if (buResources[0] == null)
                        {
                            @global.eventScr.BUSpriteSet(0, buAddressa_a.Result);
                        }
                        else
                        {
                            @global.eventScr.BUSpriteSet(0, buResources[0]);
                        }
                    }
                    if (arg[3] != "NoChange")
                    {
                        if (buResources[1] == null)
                        {
                            @global.eventScr.BUSpriteSet(1, buAddressa_b.Result);
                        }
                        else
                        {
                            @global.eventScr.BUSpriteSet(1, buResources[1]);
                        }
                    }
                    if (arg[4] != "NoChange")
                    {
                        if (buResources[2] == null)
                        {
                            @global.eventScr.BUSpriteSet(2, buAddressa_c.Result);
                        }
                        else
                        {
                            @global.eventScr.BUSpriteSet(2, buResources[2]);
                        }
                    }
                    //横位置が設定されていたら変更
                    for (int i = 0; i < 3; i++)
                    {
                        if (arg.Length > i + 7)
                        {
                            // arg[7], arg[8] and arg[9] set the x of slots 0, 1 and 2 while
                            // keeping y and z. Because the args are positional, setting slot 2
                            // needs arg[7] and arg[8] to be present too.
                            @global.eventScr.BU[i].transform.localPosition = new Vector3(@global.StringFloatChange(arg[i + 7]), @global.eventScr.BU[i].transform.localPosition.y, @global.eventScr.BU[i].transform.localPosition.z);
                        }
                    }
                    stepFlag++;
                }
            }
            else if (stepFlag == 2)
            {
                //画像を不透明に戻していく
                for (int i = 0; i < 3; i++)
                {
                    buSprn[i].color += new Color(0, 0, 0, minusAlpha);
                }
                // All three portraits fade back in here; the first one that faded out decides
                // when they have reached alpha 1.
                if (fadeNum < 0 || buSprn[fadeNum].color.a  >= 1)
                {
                    //アルファ値を１にして次へ
                    for (int i = 0; i < 3; i++)
                    {
                        // Every slot, NoChange ones included, ends at alpha 1, so a NoChange slot
                        // that was transparent before becomes visible.
                        buSprn[i].color = new Color(buSprn[i].color.r, buSprn[i].color.g, buSprn[i].color.b, 1);
                    }
                    stepFlag++;
                }
            }
            if (stepFlag >= 3)
            {
                break;
            }
        }
        MyEnd();
    }

    /// <summary>
    /// Pops a portrait in. It loads arg[3] ("folder/name") into slot arg[2] through Addressables
    /// only, then scales it up from 0 with an overshoot and a narrowing horizontal bounce, ending
    /// at scale 1. arg[4] "true" delays the sound and the animation until ButtonSkip.
    /// </summary>
    IEnumerator AppUp()
    {
        buNum[0] = int.Parse(arg[2]);
        float scaleXFloat = 0;
        float scaleYFloat = 0;
        buObj[buNum[0]].gameObject.transform.localScale = new Vector3(scaleXFloat, scaleYFloat, 1);
        // A slight blue tint at 0.9 alpha that is not reset when the animation ends.
        buSprn[buNum[0]].color = new Color(0.9f, 0.9f, 1, 0.9f);

        //変化記録
        @global.buRecord[buNum[0]] = arg[3];
        string[] changeBuName = arg[3].Split('/');
        string pathName = "BU/" + changeBuName[0] + "/" + changeBuName[1] + ".png";
        
        AsyncOperationHandle<Sprite> buAddressa = Addressables.LoadAssetAsync<Sprite>(pathName);

        // The load is awaited before the pause check or any animation; no skip shortens this wait.
        yield return new WaitUntil(() => buAddressa.IsDone);

        //でてきた立ち絵を表示
        @global.eventScr.BUSpriteSet(buNum[0], buAddressa.Result);

        if (arg[4] == "true")
        {
            stepFlag = -1;
        }
        else
        {
            stepFlag = 0;
            @global.GM.NormalSoundCreate(seApp, 1, "SE", 1, false, 1, false, false);
        }

        while (true)
        {
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;


            //フラグが-1のときはスキップボタンで開始
            if (stepFlag == -1)
            {
                if (ButtonSkip())
                {
                    stepFlag = 0;
                    @global.GM.NormalSoundCreate(seApp, 1, "SE", 1, false, 1, false, false);
                }
            }
            else if (stepFlag == 0)
            {
                //画像がだんだん大きくなる
                scaleXFloat += 0.22f;
                // Y grows 0.18 per frame until it passes 1.2.
                scaleYFloat += scaleYFloat <= 1.2f ? 0.18f : 0;
                // X passes 1.2 on frame 6 (6 × 0.22 = 1.32). The scale then snaps to 1.75 by 1.2,
                // the stretched peak.
                if (scaleXFloat >= 1.2f)
                {
                    scaleXFloat = 1.75f;
                    scaleYFloat = 1.2f;
                    stepFlag++;
                }
            }
            else if (stepFlag == 1)
            {
                //横に縮める
                scaleXFloat -= 0.175f;
                scaleYFloat -= scaleYFloat >= 1 ? 0.05f : 0;
                // From 1.75, x drops to 0.6 or less after 7 frames (0.525), then snaps to 0.6 by
                // 1.
                if (scaleXFloat <= 0.6f)
                {
                    scaleXFloat = 0.6f;
                    scaleYFloat = 1;
                    stepFlag++;
                }
            }
            else
            {
                //横に弾ませながら元の大きさに近づける
                if (stepFlag % 2 == 0)
                {
                    // Even steps widen and odd steps narrow. The snap uses the already incremented
                    // stepFlag, so each snap lands 0.05 nearer to 1 than its threshold. Trace:
                    // step 2 grows to 1.4 and snaps to 1.35; step 3 shrinks to 0.65 and snaps to
                    // 0.7; then 1.3/1.25, 0.75/0.8, 1.2/1.15 and 0.85/0.9; step 8 grows to 1.1,
                    // snaps to 1.05 and sets stepFlag 9.
                    scaleXFloat += 0.2f;
                    if (scaleXFloat >= 1.4f - (float)(stepFlag * 0.5 - 1) * 0.1f)
                    {
                        stepFlag++;
                        scaleXFloat = 1.4f - (float)(stepFlag * 0.5 - 1) * 0.1f;
                    }
                }
                else
                {
                    scaleXFloat -= 0.2f;
                    if (scaleXFloat <= 0.6f + (float)(stepFlag * 0.5 - 1) * 0.1f)
                    {
                        stepFlag++;
                        scaleXFloat = 0.6f + (float)(stepFlag * 0.5 - 1) * 0.1f;
                    }
                }
                if (ButtonSkip())
                {
                    // Skip cuts short only the bounce phase; it has no effect during the grow and
                    // squash steps.
                    stepFlag = 9;
                }
            }
            // Applied every frame, including the wait at -1, when the scale stays 0.
            buObj[buNum[0]].gameObject.transform.localScale = new Vector3(scaleXFloat, scaleYFloat, 1);
            if (stepFlag >= 9)
            {
                break;
            }
        }
        // Whether the loop ends by the bounce or by skip, the final scale is exactly 1.
        buObj[buNum[0]].gameObject.transform.localScale = new Vector3(1, 1, 1);

        MyEnd();
    }

    /// <summary>
    /// Shrinks slot arg[2] to nothing and then hides it by alpha. arg[3] "true" waits for
    /// ButtonSkip, and seApp plays when the shrink starts.
    /// </summary>
    IEnumerator AppDown()
    {
        buNum[0] = int.Parse(arg[2]);
        float scaleXFloat = 1;
        float scaleYFloat = 1;
        if (arg[3] == "true")
        {
            stepFlag = -1;
        }
        else
        {
            stepFlag = 0;
            @global.GM.NormalSoundCreate(seApp, 1, "SE", 1, false, 1, false, false);
        }
        while (true)
        {
            while (@global.eventPauseFlag)
            {
                yield return null;
            }
            yield return null;

            //フラグが-1のときはスキップボタンで開始
            if (stepFlag == -1)
            {
                if (ButtonSkip())
                {
                    stepFlag = 0;
                    @global.GM.NormalSoundCreate(seApp, 1, "SE", 1, false, 1, false, false);
                }
            }
            else if (stepFlag == 0)
            {
                //画像がだんだん小さくなる
                scaleXFloat -= 0.15f;
                scaleYFloat -= 0.15f;
                // From 1, subtracting 0.15 per frame reaches 0 or less on frame 7 (1 − 7 × 0.15 =
                // −0.05); both axes then snap to 0.
                if (scaleXFloat <= 0)
                {
                    //変数初期化して次に処理
                    stepFlag++;
                    scaleXFloat = 0;
                    scaleYFloat = 0;
                }
            }
            buObj[buNum[0]].gameObject.transform.localScale = new Vector3(scaleXFloat, scaleYFloat, 1);
            if (stepFlag >= 1)
            {
                break;
            }
        }
        // Scale returns to 1 while the color becomes @global.colorTransparent, so the slot ends
        // hidden by alpha at normal size.
        buObj[buNum[0]].gameObject.transform.localScale = new Vector3(1, 1, 1);

        //アルファ値をゼロにして非表示にする
        buSprn[buNum[0]].color = @global.colorTransparent;
        MyEnd();
    }

    /// <summary>
    /// Flashes the canvas, optionally plays a creature shout, and after a short delay swaps slot
    /// arg[2] to arg[3]. arg[4] is a BGM, arg[5] the shout index, arg[6] and arg[7] the shout
    /// volume and pitch (default 1), and arg[8] an absolute position "x|y|z" or "NoChange".
    /// </summary>
    IEnumerator CreatureChange()
    {
        int frameCount = 0;
        // -1 means no shout; otherwise the value indexes @global.commonSound.voCreatureShout.
        int shoutBuNum = @global.ArrayVariableChk(5, arg, null, null, null) ? int.Parse(arg[5]) : -1;
        bool changeFlag = false;

        @global.canvas[0].FlashEffect(1, 1, 1, 0.1f, 0.025f, 30, 1, 0, false);

        //叫ぶ
        //数字が入っていたら叫ぶ（-1を避ける）
        if (shoutBuNum > -1)
        {
            float shoutVO = @global.ArrayVariableChk(6, arg, null, null, null) ? float.Parse(arg[6]) : 1;
            float shoutVO_Pitch = @global.ArrayVariableChk(7, arg, null, null, null) ? float.Parse(arg[7]) : 1;
            @global.GM.NormalSoundCreate(@global.commonSound.voCreatureShout[shoutBuNum], shoutVO, "VO", 10, false, shoutVO_Pitch, false, false);
        }

        buNum[0] = int.Parse(arg[2]);
        //直前の立ち絵を記録
        @global.buRecord[buNum[0]] = arg[3];
        string[] changeBuName = arg[3].Split('/');
        string pathName = "BU/" + changeBuName[0] + "/" + changeBuName[1];
        Sprite buResources = @global.DebugResourceSpriteLoad(pathName);
        AsyncOperationHandle<Sprite> buAddressa = Addressables.LoadAssetAsync<Sprite>("BU/Etc/Dummy.png");
        if (buResources == null)
        {
            buAddressa = Addressables.LoadAssetAsync<Sprite>(pathName + ".png");
        }

        // Ends only when 80 counted frames have passed and the swap has happened; a load still
        // running at frame 80 keeps the loop going. Frames count only while @global.pauseFlag is
        // false, and eventPauseFlag is not checked in this loop.
        while (frameCount < 80 || !changeFlag)
        {
            if (!@global.pauseFlag)
            {
                frameCount++;
                //少し待ってから読み込み済みの立ち絵に差し替え
                if (frameCount >= 11 && !changeFlag && buAddressa.IsDone)
                {
                    if (buResources == null)
                    {
                        changeFlag = true;
                        @global.eventScr.BUSpriteSet(buNum[0], buAddressa.Result);
                    }
                    else
                    {
                        changeFlag = true;
                        @global.eventScr.BUSpriteSet(buNum[0], buResources);
                    }
                    //位置が設定されていたら変更
                    if (arg.Length > 8 && arg[8] != "NoChange")
                    {
                        string[] buChangePosition = arg[8].Split('|');
                        // Unlike in Change, this position is absolute, uses '|' separators and
                        // takes float parts, e.g. "1.5|-2|0".
                        @global.eventScr.BU[buNum[0]].transform.localPosition = new Vector3(float.Parse(buChangePosition[0]), float.Parse(buChangePosition[1]), float.Parse(buChangePosition[2]));
                    }
                    //エフェクト名の部分が設定されていたら名前取得
                    if (changeBuName.Length > 2)
                    {
                        @global.eventScr.BUEffect(buNum[0], changeBuName[2]);
                    }
                    //BGM変更
                    if (@global.ArrayVariableChk(4, arg, null, null, null))
                    {
                        // The BGM change happens on the swap frame.
                        @global.bGM.PlayBGM(arg[4]);
                    }
                }
            }
            yield return null;
        }

        MyEnd();
    }

    /// <summary>
    /// Fades slot arg[2] out by arg[3] alpha per unpaused frame while jittering it sideways around
    /// its starting world position. Optional extras are a shout (arg[5] to arg[7]) and a BGM from
    /// arg[4] started as it vanishes. arg[3] must be positive for the fade to finish; 0.02 takes 50
    /// frames.
    /// </summary>
    IEnumerator BossCreatureDestroy()
    {
        int bNum = int.Parse(arg[2]);
        // Reset here because it drives the four-frame jitter cycle below.
        stepCount = 0;
        float fadeAlpha = 1;
        float minusSpeed = @global.StringFloatChange(arg[3]);
        //敵の初期位置	
        Vector3 homePosition = buObj[bNum].transform.position;

        if (@global.ArrayVariableChk(5, arg, null, null, null))
        {
            int shoutBuNum = int.Parse(arg[5]);

            float shoutVO;
            float shoutVO_Pitch;
            if (@global.ArrayVariableChk(6, arg, null, null, null)){
                shoutVO = @global.StringFloatChange(arg[6]);
            }else{
                shoutVO = 1;
            }
            if(@global.ArrayVariableChk(7, arg, null, null, null)){
                shoutVO_Pitch = @global.StringFloatChange(arg[7]);
            }else{
                shoutVO_Pitch = 1;
            }
            //数字が入っていたら叫ぶ
            if (shoutBuNum > -1)
            {
                @global.GM.NormalSoundCreate(@global.commonSound.voCreatureShout[shoutBuNum], shoutVO, "VO", 10, false, shoutVO_Pitch, true, false);
            }

        }
        while (true)
        {
            if (!@global.pauseFlag)
            {
                //アルファ値を下げる
                fadeAlpha -= minusSpeed;
                buSprn[bNum].color = new Color(1, 1, 1, fadeAlpha);

                //震え
                stepCount++;
                // stepCount is incremented before these checks, so the first frame uses case 1,
                // and after case 3 sets it to -1 the next frame uses case 0. The cycle of x
                // offsets from homePosition is right 0–0.05, right 0.1–0.2, left 0–0.05, left
                // 0.1–0.2.
                if (stepCount == 0)
                {
                    buObj[bNum].transform.position = homePosition - new Vector3(UnityEngine.Random.Range(0.1f, 0.2f), 0, 0);
                }
                else if (stepCount == 1)
                {
                    buObj[bNum].transform.position = homePosition + new Vector3(UnityEngine.Random.Range(0.0f, 0.05f), 0, 0);
                }
                else if (stepCount == 2)
                {
                    buObj[bNum].transform.position = homePosition + new Vector3(UnityEngine.Random.Range(0.1f, 0.2f), 0, 0);
                }
                else if (stepCount == 3)
                {
                    buObj[bNum].transform.position = homePosition - new Vector3(UnityEngine.Random.Range(0.0f, 0.05f), 0, 0);
                    stepCount = -1;
                }


                //消えたらBGM開始
                if (fadeAlpha  <= 0 && @global.ArrayVariableChk(4, arg, null, null, null))
                {
                    //BGM開始
                    @global.bGM.PlayBGM(arg[4]);
                }
            }
            yield return null;
            // The BGM call above and this exit happen on the frame alpha first reaches 0, so the
            // BGM starts once. While paused, neither the alpha nor the jitter changes.
            if (fadeAlpha  <= 0)
            {
                break;
            }
        }

        buSprn[bNum].color = @global.colorTransparent;
        // Puts the object back at homePosition, undoing the last jitter offset, and leaves the
        // slot transparent.
        buObj[bNum].transform.position = homePosition;
        MyEnd();

    }

}
