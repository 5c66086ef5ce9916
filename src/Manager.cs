/*
 * Runs a timed coin-matching game on a 5x5 board of coins. Coin values are in cents. The player
 * reaches a target amount in one of two ways: by dragging a chain of neighbouring coins whose
 * values sum to it, or by tapping single coins, each of which subtracts its value from the target.
 * The countdown is a wall-clock deadline held in end, and bonuses and penalties shift it. A
 * generation counter stops stale countdown and score-ticker coroutines. Matched coins get their
 * replacement in sArray and coinTotals at once, and an iTween callback chain then animates the old
 * coin away and reveals the new one. Each new target comes from matchDigit, which climbs or falls
 * by a per-round step, and crossing a round's limit clears and rebuilds the board.
 */
using UnityEngine;
using System;
using Vectrosity;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public sealed class Manager : MonoSingleton<Manager> {
    /// <summary>
    /// While true, all finger handlers ignore input and TimerCountdown exits at its next pass.
    /// GameOver sets it as well, so nothing is playable until SetupGame clears it.
    /// </summary>
    public bool bMenuUp { get; private set; }
    
    /// <summary>
    /// Handles whether or not the with the whole game has been paused for a
    /// menu/pop-up
    /// </summary>
    /// <param name="pause">
    /// A <see cref="System.Boolean"/>
    /// </param>
    public void PauseGameForMenu(bool pause) {
        if (pause) {
            bMenuUp = true;
            // The time left is measured against the deadline before the countdown coroutine sees
            // bMenuUp and stops.
            pauseTime = end - DateTime.Now;
        } else if (bMenuUp && !bGameOver) {
            // Only a paused, running game has a countdown to resume.
            bMenuUp = false;
            // The cast drops the fraction, so 42.7 seconds left resumes as a 43-second countdown.
            // The new coroutine takes a fresh run number, so any older countdown also ends.
            StartCoroutine(TimerCountdown((int)pauseTime.TotalSeconds +1));
        }
    }
    
    const int GRID_WIDTH = 5;
    const int GRID_HEIGHT = 5;
    public Coin[] coinPrefabs;
    public LayerMask coinLayer;
    public GameObject NGUIPanel;
    public GameObject NGUICoinBox;
    public GameObject NGUIGameOverBtn;
    public GameObject NGUIResultsScreen;
    public GameObject NGUIForegroundPanel;
    public GameObject NGUISettingsMenu;
    public GameObject NGUIAchievementsWindow;
    /// <summary>
    /// One Coin per board cell. Index i is drawn at column i % 5 and row i / 5, so index 7 sits at
    /// column 2, row 1.
    /// </summary>
    Coin[] sArray = new Coin[25];
    /// <summary>
    /// Counts the coins now on the board, keyed by cent value. The keys are 1, 5, 10, 25, 50 and
    /// 100. It is updated whenever a coin is created or popped, and getNewCoin and the target's
    /// penny check read it.
    /// </summary>
    Dictionary<int, int> coinTotals = new Dictionary<int, int>();
    /// <summary>
    /// The coins of the chain being dragged, in the order they were selected. selectListLocations
    /// holds their positions in the same order for the drawn line.
    /// </summary>
    List<GameObject> touchList = new List<GameObject>();
    List<Vector3> selectListLocations = new List<Vector3>();
    public UILabel timeLabel;
    public UILabel scoreLabel;
    public UILabel matchAmtLabel;
    public UILabel currentTotalLabel;
    /// <summary>
    /// score is the real score, and tickerScore is the value shown while it counts up toward score.
    /// totalMatched is the sum of the current chain. matchDigit is the base from which the next
    /// target is built.
    /// </summary>
    int score, matchAmount, totalMatched, matchDigit, tickerScore;
    int scorePerTick;
    float scoreTickInterval;
    int gameRound;
    public UILabel roundLabel;
    public UILabel gameRoundLabel;
    
    int scoreBonusTime;
    bool bGameOver;
    
    TimeSpan pauseTime;
    DateTime end;
    /// <summary>
    /// Generation numbers. Each new countdown or ticker coroutine increments one, and an older
    /// coroutine that finds it changed stops.
    /// </summary>
    int countdownRun, tickerRun;
    public Material lineMaterial;
    public Texture2D lineCap;
    
    public GameObject testSparkle;
    public GameObject testTimeEfx;
    public Coin bonusCoinPrefab;
	
	PlusTimeText timeFactory;
	TextFactory textFactory;
	VectorLine selectLine;
	float selectLineSize;

    /// <summary>
    /// Picks the prefab for a new coin. While the board has no coin of value 1, 5 or 10, the first
    /// such missing value's prefab is forced, so those small coins are always back on the board
    /// after the next spawn. Otherwise the mix depends on the round.
    /// </summary>
    GameObject getNewCoin() {
        if (coinTotals[1] <= 0)
            return coinPrefabs[0].gameObject;
        else if (coinTotals[5] <= 0)
            return coinPrefabs[1].gameObject;
        else if (coinTotals[10] <= 0)
            return coinPrefabs[2].gameObject;
        else {
            GameObject returnValue = null;
            if (gameRound == 1 || gameRound == 2) {
                //go from mostly pennies to mostly quarters
                int i = UnityEngine.Random.Range(0, 1000);
                // In round 1 matchDigit starts at 10, which gives diff 0, and diff reaches 8 when
                // matchDigit is 90. From matchDigit 100 upward the even split below applies.
                int diff = matchDigit/10 - 1;
                if (diff <= 8) {
                    int penStart = 310;
                    int penSpread = penStart - 250;
                    int otherSpread = penSpread / 3;
                    // Integer division makes the steps 7 and 2. At diff 0 the cut-offs are 310,
                    // 540 and 770 out of 0..999, which favours index 0 (311 rolls) over index 3
                    // (229 rolls). At diff 8 they are 254, 500 and 746, close to one quarter each.
                    int penAmt = -(penSpread / 8) * diff + penStart;
                    int nicAmt = otherSpread / 8 * diff + (250 - otherSpread) + penAmt;
                    int dimAmt = otherSpread / 8 * diff + (250 - otherSpread) + nicAmt;
                    if (i <= penAmt) returnValue = coinPrefabs[0].gameObject; 
                    else {
                        if (i <= nicAmt) returnValue = coinPrefabs[1].gameObject; 
                        else {
                            if ( i <= dimAmt) returnValue = coinPrefabs[2].gameObject;
                            else returnValue = coinPrefabs[3].gameObject; 
                        }
                    }
                }
                else {
                    //its one of each.
                    if (i <= 250) returnValue = coinPrefabs[0].gameObject;
                    else {
                        if (i<= 500) returnValue = coinPrefabs[1].gameObject;
                        else {
                            if (i <= 750) returnValue = coinPrefabs[2].gameObject;
                            else returnValue = coinPrefabs[3].gameObject;
                        }
                    }
                }
                    
            }
            else if (gameRound == 3 || gameRound == 4) {
                //its one each
                int i = UnityEngine.Random.Range(0, 100);
                if (i <= 20) returnValue = coinPrefabs[0].gameObject; 
                else {
                    if (i <= 40) returnValue = coinPrefabs[1].gameObject; 
                    else {
                        if ( i <= 60) returnValue = coinPrefabs[2].gameObject;
                        else {
                            if (i<= 80) returnValue = coinPrefabs[3].gameObject;
                            else {
                                if (i <= 100) returnValue = coinPrefabs[4].gameObject;
                            }
                         }
                    }
                }
                
            }
            else if (gameRound >= 5) {
                //same as above but with one more
                int i = UnityEngine.Random.Range(0, 100);
                if (i <= 17) returnValue = coinPrefabs[0].gameObject; 
                else {
                    if (i <= 34) returnValue = coinPrefabs[1].gameObject; 
                    else {
                        if ( i <= 51) returnValue = coinPrefabs[2].gameObject;
                        else {
                            if (i<= 68) returnValue = coinPrefabs[3].gameObject;
                            else {
                                if (i <= 84) returnValue = coinPrefabs[4].gameObject;
                                else {
                                    if (i <= 100) returnValue = coinPrefabs[5].gameObject;
                                }
                            }
                        }
                    }
                }
            }
            return returnValue;
        }
    }
    /// <summary>
    /// The dictionary indexer throws for a missing key, so coinValue must be one of the six keys
    /// that ResetGameBoard sets.
    /// </summary>
    void AddOrRemoveCoin(int coinValue, bool adding) {
        if (adding)
            coinTotals[coinValue]++;
        else
            coinTotals[coinValue]--;
    }
    /// <summary>
    /// Rebuilds all 25 cells but does not destroy the old coins, so callers destroy them first. The
    /// counts are zeroed before spawning because getNewCoin reads them. On an empty board that
    /// makes cells 0, 1 and 2 take prefabs 0, 1 and 2 before random picks begin.
    /// </summary>
    void ResetGameBoard() {
        coinTotals[1] = 0;
        coinTotals[5] = 0;
        coinTotals[10] = 0;
        coinTotals[25] = 0;
        coinTotals[50] = 0;
        coinTotals[100] = 0;

        for (int i = 0; i < 25; i++) {
            // Cell i is placed at x = (i % 5) * 142 + 76 and y = (i / 5) * 143 + 220. Cell 7 lands
            // at (360, 363).
            var go = (GameObject)Instantiate(getNewCoin(), new Vector3((i % GRID_WIDTH) * 142 + 76, (i / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
            go.transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
            go.transform.localScale = new Vector3(1, 1, 1);
            iTween.ShakeScale(go, new Vector3(1.15f, 1.15f, 1.0f), 1f);
            Coin gc = go.GetComponent<Coin>();
            sArray[i] = gc;
            AddOrRemoveCoin(gc.CoinValue, true);
            // The index suffix gives each coin a distinct name within the board.
            go.name = go.name + i;
            go.transform.parent = transform;
        }
    }
    void SetupGame() {
        score = 0;
        matchAmount = 0;
        totalMatched = 0;
        matchDigit = 10;
        UpdateLabels();
        gameRound = 1;
        roundLabel.text = "Round";
        gameRoundLabel.text = gameRound.ToString();
        scoreBonusTime = 0;
        tickerScore = 0;
        scorePerTick = 1;
        scoreTickInterval = 0.05f;
        // The chain line width scales with screen width from a base of 15 at 480 pixels, so a
        // 960-pixel screen draws it 30 wide.
        selectLineSize = 15;
        selectLineSize *= (Screen.width / 480.0f);

        bMenuUp = false;
        
        timeFactory = GetComponent<PlusTimeText>();
		textFactory = GetComponent<TextFactory>();
        // The board must exist before SetNewMatchAmount, which reads the penny count in
        // coinTotals.
        ResetGameBoard();
        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.gameStartCoinsDropSound);
        // The extra second makes the first display read 2:00 rather than 1:59.
        StartCoroutine(TimerCountdown (120+1));
        // Starting a new ticker bumps tickerRun, which ends the ticker from any earlier game.
        StartCoroutine(scoreTicker());
        
        SetNewMatchAmount();
		textFactory.PunchRoundText(gameRound);
    }
   
    
    void Start() {
		VectrosityEndcap.InitializeEndcap();
        for (int i = 0; i < 25; i++) {
            var go = NGUITools.AddChild(NGUIPanel, NGUICoinBox);
            // The coin backgrounds use the same grid as the coins, shifted by (-360, -600) into
            // the NGUI panel's local space. They are built once here and survive restarts.
            go.transform.localPosition = new Vector3((i%GRID_WIDTH)*142 + 76 - 360, (i/GRID_HEIGHT)*143 + 220 - 600);

        }
        SetupGame();

		
    }
    /// <summary>
    /// Restarting relies on SetupGame starting a new countdown and ticker, whose new run numbers
    /// stop the old coroutines.
    /// </summary>
    public void RestartGame() {
        
        foreach (Coin go in sArray)
            GameObject.Destroy(go.gameObject);
        SetupGame();
        MonoSingleton<ScoreManager>.Instance.InitializeScoreObject();
        if (bGameOver)
            bGameOver = false;
        NGUITools.SetActive(NGUIGameOverBtn, false);
    }

    void ClearCurrentSelections() {
        touchList.Clear();
        selectListLocations.Clear();
		// Destroying the line through the reference lets OnFingerMove build a fresh line when a
		// new chain reaches two coins.
		VectorLine.Destroy(ref selectLine);
        totalMatched = 0;
        UpdateLabels();
    }
    
    IEnumerator TimerCountdown(int seconds) {
        end = DateTime.Now.AddSeconds(seconds);
        var run = ++countdownRun;
        TimeSpan ts;
        // The deadline is reread each pass, so bonus and penalty seconds added to end take effect
        // without restarting the coroutine. A newer countdown ends this one.
        while ((ts = end - DateTime.Now).Ticks > 0) {
            if (bMenuUp || run != countdownRun) {
                yield break;
            }
            timeLabel.text = String.Format("{0}:{1:D2}", ts.Minutes, ts.Seconds);
            // The label is refreshed twice a second, so its whole seconds never lag more than half
            // a second behind the deadline.
            yield return new WaitForSeconds(0.5f);
        }
        // Reached only when the deadline passes. A pause or a newer countdown leaves through yield
        // break and skips this call.
        GameOver();
    }
    IEnumerator scoreTicker() {
        // A restart's new ticker ends this one.
        var run = ++tickerRun;
        while (run == tickerRun) {
            if (tickerScore < score) {
                // The step delay spreads the remaining gap over about 1.5 seconds and is capped at
                // 0.08 seconds. A gap of 100 ticks every 0.015 seconds, and a gap of 10 would give
                // 0.15 but is held to 0.08.
                scoreTickInterval = 1.5f / (score - tickerScore);
                if (scoreTickInterval > 0.08f)
                    scoreTickInterval = 0.08f;
                tickerScore += scorePerTick;
            }
            // The clamp covers a step larger than the remaining gap, and a score that dropped
            // below the shown value.
            if (tickerScore > score)
                tickerScore = score;
            UpdateLabels();
            yield return new WaitForSeconds(scoreTickInterval);
        }
    }
    void GameOver() {
        ClearCurrentSelections();
        // The flag is set before the pause so that a later PauseGameForMenu(false), for example
        // from OnApplicationPause, does not restart the timer.
        bGameOver = true;
        MonoSingleton<ScoreManager>.Instance.Score = score;
        MonoSingleton<ScoreManager>.Instance.AddGamePlayed();
        MonoSingleton<ResultsManager>.Instance.ShowResultsWindowWithResults(MonoSingleton<ScoreManager>.Instance);
        MonoSingleton<ScoreManager>.Instance.DataToLog();
        MonoSingleton<ScoreManager>.Instance.SaveScoreObject();
        // Setting bMenuUp stops the countdown coroutine and blocks every finger handler until
        // RestartGame.
        PauseGameForMenu(true);
    }

    /// <summary>
    /// Returns every coin on the coin layer under the screen point. A hit counts only if it lies
    /// closer to the coin's centre than half the coin's rendered width, a round test inside the
    /// collider. The list is empty when nothing qualifies.
    /// </summary>
    List<RaycastHit> RaycastCoins(Vector3 pos) {
        var ray = Camera.main.ScreenPointToRay(pos);
        var hits = Physics.RaycastAll(ray, Mathf.Infinity, coinLayer);
        var coinHits = new List<RaycastHit>();
        foreach (var h in hits) {
            var go = h.collider.gameObject;
            var dist = Vector3.Distance(h.point, go.transform.position);
            if (dist < go.renderer.bounds.extents.x) {
                coinHits.Add(h);
            }
        }
        return coinHits;
    }
    void UpdateLabels() {
        scoreLabel.text = String.Format("{0}", tickerScore);
        // The amounts are cents shown as currency in the current culture, so 137 shows as 1.37,
        // for example $1.37.
        matchAmtLabel.text = String.Format("{0:C}", matchAmount/100.0f);
        currentTotalLabel.text = String.Format("{0:C}", totalMatched/100.0f);
    }
    
    /// <summary>
    /// Handles a tap on a single coin against the target. A coin worth more than the target cancels
    /// the chain. A coin worth exactly the target completes the match and sets a new target. A
    /// smaller coin is subtracted from the target and costs one second.
    /// </summary>
    void OnFingerTap(FingerGestures.Events.Tap e) {
        if (!bGameOver && !bMenuUp) {
            var coinHits = RaycastCoins(e.Position);

            foreach (var coinHit in coinHits) {
                var go = coinHit.collider.gameObject;
                if (!go.GetComponent<Coin>().coinCanBeTouched)
                    return;
                int val = go.GetComponent<Coin>().CoinValue;
                if (val > matchAmount) {
                    ClearCurrentSelections();
                    MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.noMatchSound);
                    return;
                } else if (val == matchAmount) {
                    if (go.GetComponent<Coin>().state == CoinState.STATE_SHINY)
                        score += 2;
                    MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
                    MonoSingleton<ScoreManager>.Instance.AddMatchToLargest(matchAmount);
                    // The score uses whatever chain touchList holds at this moment, not just the
                    // tapped coin.
                    CalculateScore();
                    SetNewMatchAmount();
                    if (go.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
                        PopOffCoinAndReplace(go, 0f, true);
                        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
                    }
                    else {
                        PopOffCoinAndReplace(go, 0f);
                        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
                    }
                    MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.matchedChainSound);
                    ClearCurrentSelections();
                } else {
                    if (go.GetComponent<Coin>().state == CoinState.STATE_TIME) {
                        end = end.AddSeconds(11);
                        timeFactory.CreateAndAnimateBonusTime(10, go.transform.position);
                        MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(10);
                    }
                    else if (go.GetComponent<Coin>().state == CoinState.STATE_SHINY)
                        score += 4;
                    // Example: a target of 37 and a tapped dime leave a target of 27.
                    matchAmount -= val;
                    UpdateLabels();
                    if (go.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
                        PopOffCoinAndReplace(go, 0f, true);
                        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
                    }
                    else {
                        PopOffCoinAndReplace(go, 0f);
                        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
                    }
                    timeFactory.CreateAndAnimateNegativeTime(go.transform.position);
                    end = end.AddSeconds(-1);
                }
                // Both the exact and the partial branch record the coin in the stats. The branch
                // that cancels the chain returns before reaching this.
                MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(1);
                MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(val);
                MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(new List<GameObject>(1) {go});
            }
        }
    }
    
    void OnFingerDown(FingerGestures.Events.FingerDown e) {
        if (!bGameOver && !bMenuUp) {
            var coinHits = RaycastCoins(e.Position);
            foreach (var coinHit in coinHits) {
                var go = coinHit.collider.gameObject;
                if (!go.GetComponent<Coin>().coinCanBeTouched)
                    return;
                // A coin already in the chain is not added again, but it still gets the punch and
                // the sound.
                if (!touchList.Contains(go)) {
                    touchList.Add(go);
                    totalMatched += go.GetComponent<Coin>().CoinValue;
                    UpdateLabels();
					
					selectListLocations.Add(go.transform.position);

                }
                // A running iTween component means the coin is already animating, so no second
                // tween is stacked on it.
                if (go.GetComponent<iTween>() == null)
                    iTween.PunchScale(go, new Vector3(-0.3f, -0.3f, 1f), 0.6f);    
                MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinSelectSound);
            }
        }
    }
    /// <summary>
    /// Extends or cuts back the chain as the finger slides. Staying on the last coin does nothing.
    /// A coin more than one cell away from the last is ignored, and a coin already in the chain
    /// cuts the chain back to it. When the chain is empty, the first coin is taken without an
    /// adjacency check.
    /// </summary>
    void OnFingerMove(FingerGestures.Events.FingerMove e) {
        if (!bGameOver && !bMenuUp) {
            var coinHits = RaycastCoins(e.Position);
            foreach (var coinHit in coinHits) {
                var go = coinHit.collider.gameObject;
                if (!go.GetComponent<Coin>().coinCanBeTouched)
                    return;
                if (touchList.Count != 0 && go == touchList[touchList.Count - 1])
                    return;
                if (touchList.Count != 0 && isMoreThanOneSpaceAway(go.GetComponent<Coin>()))
                    return;
                if (touchList.Contains(go)) {
                    TruncateCoinList(go);
                    MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinDeselectSound);
                } else if (!touchList.Contains(go)) {
                    touchList.Add(go);
                    totalMatched += go.GetComponent<Coin>().CoinValue;
                    UpdateLabels();
                    if (go.GetComponent<iTween>() == null) {
                        iTween.PunchScale(go, new Vector3(-0.3f, -0.3f, 1f), 0.6f);
                    }
                    selectListLocations.Add(go.transform.position);
                    if (selectListLocations.Count == 2) {
                        // A chain cut back to its first coin still holds its old line.
                        VectorLine.Destroy(ref selectLine);
                        // The line is first built when the chain has two points, since a single
                        // point cannot draw a segment.
                        selectLine = new VectorLine ("selectLine", selectListLocations.ToArray(), Color.white, lineMaterial, selectLineSize, LineType.Continuous, Joins.Weld);
                        selectLine.endCap = "RoundEnd";
                        selectLine.continuousTexture = true;
                        selectLine.Draw();
                    }
                    else if (selectListLocations.Count > 2) {
                        selectLine.endCap = null;
                        selectLine.Resize(selectListLocations.ToArray());
                        selectLine.endCap = "RoundEnd";
                        selectLine.Draw();
                    }
                    MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinSelectSound);
					
                }
            }
        }
    }
    
    /// <summary>
    /// The points grow with the square of the chain length and are multiplied by twice the
    /// shiny-coin count. A chain of 4 scores 16, with one shiny coin 32, and with two shiny coins
    /// 64.
    /// </summary>
    void CalculateScore() {
        int mod = 1;
        int shinyCoins = touchList.FindAll(c => c.GetComponent<Coin>().state == CoinState.STATE_SHINY).Count;
        if (shinyCoins > 0){
            mod = 2 * (shinyCoins);
        }
        score += mod * (touchList.Count*touchList.Count);
        UpdateLabels();
        // Every 100 points crossed earns 3 seconds, and scoreBonusTime counts the hundreds already
        // credited. Example: with 2 credited and the score going from 190 to 320, 320 / 100 = 3,
        // so one more hundred gives 3 seconds. Points that taps add directly are credited here on
        // the next call.
        int tempScoreBonusTime = score / 100;
        if (tempScoreBonusTime > scoreBonusTime) {
            int bonusTime = tempScoreBonusTime - scoreBonusTime;
            end = end.AddSeconds(bonusTime*3);
            MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj((bonusTime*3));
            timeFactory.CreateAndAnimateBonusTime(bonusTime * 3, new Vector3(scoreLabel.transform.position.x + 50, scoreLabel.transform.position.y));
            
            scoreBonusTime += bonusTime;
        }
    }

    /// <summary>
    /// Reveals the replacement coin that PopOffCoinAndReplace created inactive in this cell, with a
    /// random spin and a shake.
    /// </summary>
    void CreateNewCoinFromOld(int sIdx) {
        var go = sArray[sIdx].gameObject;
        go.SetActive(true);
        go.transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
        go.transform.localScale = new Vector3(1, 1, 1);
        iTween.ShakeScale(go, new Vector3(-0.7f, -0.7f, 1f), 0.5f);
    }
    /// <summary>
    /// This is the iTween oncomplete target for a coin that has been lifted off the board. It
    /// squashes the coin back and forth on y and drops it to 5% of the viewport height, keeping its
    /// x. The same parameter table is then passed on to DestroyOldCreateNew.
    /// </summary>
    void MoveMeToTheBottom(object o) {
        var param = (Hashtable)o;
        var go = (GameObject)param["obj"];
        iTween.ScaleBy(go, iTween.Hash("amount", new Vector3(0.0f, 0.9f, 0.0f), "time", 1f, "easetype", "easeInOutSine", "looptype", "pingPong", "speed", 30f));
        Vector3 sPos = Camera.mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.05f));
        sPos.x = go.transform.position.x;
        iTween.MoveTo(go, iTween.Hash("position", sPos, "time", 0.35f, "easetype", "easeInQuad", "oncomplete", "DestroyOldCreateNew", "oncompletetarget", gameObject, "oncompleteparams", param));
        

    }
    void DestroyOldCreateNew(object o) {
        var param = (Hashtable)o;
        Destroy((GameObject)param["obj"]);
        // createNew is false for the decorative bonus coin, so only the real popped coin reveals
        // the cell's replacement.
        if ((bool)param["createNew"])
            CreateNewCoinFromOld((int)param["idx"]);
    }
    void PopOffCoinAndReplace(GameObject g, float delay) {
        PopOffCoinAndReplace(g, delay, false);
    }
    /// <summary>
    /// g must currently be in sArray, otherwise idx is -1. The replacement is created right away
    /// but kept inactive. That way sArray and coinTotals already describe the new coin while the
    /// old one, now untouchable, plays its lift, drop and destroy chain.
    /// </summary>
    void PopOffCoinAndReplace(GameObject g, float delay, bool withBonus) {
        var idx = Array.IndexOf(sArray, g.GetComponent<Coin>());
        var lastPos = g.transform.position;
        g.GetComponent<Coin>().coinCanBeTouched = false;
        // The old value's count is removed before getNewCoin runs, so a popped last penny makes
        // the replacement a penny.
        AddOrRemoveCoin(sArray[idx].CoinValue, false);


        GameObject go = (GameObject)Instantiate(getNewCoin(), new Vector3((idx % GRID_WIDTH) * 142 + 76, (idx / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
        go.transform.parent = transform;
        go.SetActive(false);
        Coin gc = go.GetComponent<Coin>();
        sArray[idx] = gc;
        AddOrRemoveCoin(gc.CoinValue, true);

        var param = new Hashtable();
        param.Add("obj", g);
        param.Add("idx", idx);
        param.Add("createNew", true);
        // Lifts the old coin 100 units in 0.1 seconds after the given delay, then hands over to
        // MoveMeToTheBottom.
        iTween.MoveTo(g, 
            iTween.Hash("position", new Vector3(lastPos.x, lastPos.y+100, lastPos.z),
            "time", 0.1f,
            "delay", delay,
            "oncomplete", "MoveMeToTheBottom",
            "oncompletetarget", gameObject,
            "oncompleteparams", param));

        if (withBonus) {
            var bonus = (GameObject)Instantiate(bonusCoinPrefab.gameObject, new Vector3((idx % GRID_WIDTH) * 142 + 76, (idx / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
            param = new Hashtable();
            param.Add("obj", bonus);
            param.Add("idx", idx);
            param.Add("createNew", false);
            // Range(20, 75) gives a sideways offset of 20 to 74 units, and Range(0, 2) flips it
            // left half the time.
            var x = UnityEngine.Random.Range(20, 75);
            if (UnityEngine.Random.Range(0, 2) == 1) x *= -1;
            // Inside this block, end is a local destination that hides the countdown deadline
            // field. Writing to it does not change the timer.
            var end = new Vector3(bonus.transform.position.x + x, bonus.transform.position.y + 250, bonus.transform.position.z);
            var d = end - bonus.transform.position;
            var path = new Vector3[4] { 
                bonus.transform.position, 
                new Vector3(bonus.transform.position.x + d.x * 0.1f, bonus.transform.position.y + d.y * 0.3f, d.z * 0.3f), 
                new Vector3(bonus.transform.position.x + d.x * 0.5f, bonus.transform.position.y + d.y * 0.6f, d.z * 0.6f),
                end };
            iTween.MoveTo(bonus, iTween.Hash(
                "path", path,
                "time", 0.2f,
                "delay", delay,
                "oncomplete", "MoveMeToTheBottom",
                "oncompletetarget", gameObject,
                "oncompleteparams", param));
        }

    }
    void OnFingerUp(FingerGestures.Events.FingerUp e) {
        if (!bGameOver && !bMenuUp) {
            // A one-coin chain is rejected here, since single coins are matched by tapping.
            if (touchList.Count == 1) {
                MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.noMatchSound);
                ClearCurrentSelections();
                return;
            }
            int matchVal = touchList.Select(x => x.GetComponent<Coin>().CoinValue).Sum();
            if (matchVal == matchAmount) {
                MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
                MonoSingleton<ScoreManager>.Instance.AddMatchToLargest(matchAmount);
                MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count);
                MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(matchVal);
                MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(touchList);

                CalculateScore();
                MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.matchedChainSound);
                 bool shinyFlag = touchList.FindAll(c => c.GetComponent<Coin>().state == CoinState.STATE_SHINY).Count >= 1;
                if (shinyFlag) {
                    MonoSingleton<ScoreManager>.Instance.AddBonusToTotal(touchList.Count);
                    // The coin count is added a second time only for a chain that contains a shiny
                    // coin.
                    MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count); //if you match 3 shiny coins it only gives you 2.  so give 3 + 3
                }
                
                for (var i = 0; i < touchList.Count; i++){
                    GameObject go = touchList[i];
                    // The pops are staggered evenly over less than 0.15 seconds. Five coins start
                    // at 0, 0.03, 0.06, 0.09 and 0.12.
                    float delay = i * (0.15f/touchList.Count);
                    if (shinyFlag )
                        PopOffCoinAndReplace(go, delay, true);
                    else 
                        PopOffCoinAndReplace(go, delay);
                }
                // touchList still holds the popped coins, so their values can be counted here.
                // sArray, however, already holds the replacements, so a fresh coin can be the one
                // chosen to shine below.
                var pennies = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 1);
                var nickles = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 5);
                var dimes = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 10);
                var quarters = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 25);
                var halfs = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 50);
                var dollars = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 100);
                int pennyCount = pennies.Count;
                int dimeCount = dimes.Count;
                int nickleCount = nickles.Count;
                int quarterCount = quarters.Count;
                int halfCount = halfs.Count;
                int dollarCount = dollars.Count;
                int[] coinChecks = new int[6] {pennyCount,  nickleCount, dimeCount , quarterCount , halfCount , dollarCount};
                string[] coinMessages = new string[6] {"PENNIES", "NICKELS", "DIMES", "QUARTERS", "HALF DOLLARS", "DOLLARS"};
                
                for(int i = 0; i < coinChecks.Length; i ++){
                    // Each denomination with five or more coins in the chain gives its own reward:
                    // a random normal coin turns shiny, plus 10 seconds. A chain with five pennies
                    // and five nickels earns both.
                    if(coinChecks[i] >= 5){
                        List<Coin> possibleSparkles = sArray.ToList().FindAll(c => c.state == CoinState.STATE_NORMAL);
                        Coin coinToBeSpecial =possibleSparkles[UnityEngine.Random.Range(0, possibleSparkles.Count)];
                        AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
                        end = end.AddSeconds(10);
                        MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(10);
                        timeFactory.CreateAndAnimateBonusTime(10, new Vector3(scoreLabel.transform.position.x + 250, scoreLabel.transform.position.y + 100));
                        textFactory.PunchMatchText("5x " + coinMessages[i]);
                        MonoSingleton<ScoreManager>.Instance.AddFiveTimesMatch();
                    }
                }
                
                // A variety match needs at least one coin each of 1, 5, 10 and 25. It gives 5
                // seconds, 10 with a 50, and 15 with both a 50 and a 100. A 100 without a 50 still
                // gives 5.
                if(pennyCount > 0 && nickleCount > 0 && dimeCount > 0 && quarterCount > 0){
                    int amt = 0;
                    List<Coin> possibleSparkles = sArray.ToList().FindAll(c => c.state == CoinState.STATE_NORMAL);
                    Coin coinToBeSpecial =possibleSparkles[UnityEngine.Random.Range(0, possibleSparkles.Count)];
                    AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
                    if(halfCount > 0){
                        if(dollarCount > 0) {
                            amt = 15;
                        }
                        else {
                            amt = 10;   
                        }   
                    }else{
                        amt = 5;   
                    }
                    end = end.AddSeconds(amt);
                    MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(amt);
                    timeFactory.CreateAndAnimateBonusTime(amt, new Vector3(scoreLabel.transform.position.x + 250, scoreLabel.transform.position.y + 100));
                    textFactory.PunchMatchText("VARIETY MATCH!");
                    MonoSingleton<ScoreManager>.Instance.AddVarietyMatch();
                }
                SetNewMatchAmount();
                ClearCurrentSelections();
            }
            else {
                // A finger lifted without any chain just resets the selection silently.
                if (touchList.Count > 0)
                    MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.noMatchSound);
                ClearCurrentSelections();
                return;
            }
        }
    }
    
    /// <summary>
    /// Marks a coin with a state and attaches the matching effect. The effect is parented to the
    /// coin, so it moves and is destroyed with it. Render queue 4000 draws it after ordinary scene
    /// geometry.
    /// </summary>
    void AddEffect(Coin c, CoinState cs) {
        GameObject go = null;
        if (cs == CoinState.STATE_SHINY)
            go = testSparkle;
        else if (cs == CoinState.STATE_TIME)
            go = testTimeEfx;
        
        MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.bonusCoinSound, 1f);
        var gsp = (GameObject)Instantiate(go, c.transform.position, Quaternion.identity);
        gsp.renderer.material.renderQueue = 4000;
        var pos = gsp.transform.position;
        pos.y += 5f;
        pos.z = -1;
        gsp.transform.position = pos;
        gsp.transform.parent = c.transform;
        c.state = cs;
    }

    
    /// <summary>
    /// Sets the next target. It first checks whether matchDigit has crossed the current round's
    /// limit, which moves to the next round, rebuilds the board and may reset matchDigit. Then it
    /// adds a random 0-9 and steps matchDigit by the round's amount.
    /// </summary>
    void SetNewMatchAmount() {
        int ROUND1_LIMIT = 120;
        // Shine carries across a board rebuild by count, not by position. The same number of new
        // random coins become shiny.
        System.Action clearBoardAndNewCoins = () => {
            List<Coin> currentShinies = sArray.ToList().FindAll(c => c.state == CoinState.STATE_SHINY);
            foreach (var g in sArray)
                GameObject.Destroy(g.gameObject);
            ResetGameBoard();
            for (int i=0; i < currentShinies.Count; i++){ 
                List<Coin> possibleSparkles = sArray.ToList().FindAll(c => c.state == CoinState.STATE_NORMAL);
                Coin coinToBeSpecial =possibleSparkles[UnityEngine.Random.Range(0, possibleSparkles.Count)];
                AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
            }
            MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.gameStartCoinsDropSound);
        };
        // Traced from SetupGame: round 1 targets are based on 10 to 120. At 130 round 2 starts
        // from 110 and falls to 10. At 0, round 3 climbs from 50 to 290, round 4 falls from 270 to
        // 50, round 5 climbs from 100 to 580, round 6 falls from 540 to 100, and the bonus round
        // then climbs from 100 with no end.
        if (gameRound == 1 && matchDigit > ROUND1_LIMIT) {
            gameRound = 2;
            gameRoundLabel.text = gameRound.ToString();
            MonoSingleton<ScoreManager>.Instance.Round = gameRound;
            // The base steps back below the limit before the new round's decreasing targets begin,
            // for example from 130 to 110.
            matchDigit -= 20;
            clearBoardAndNewCoins();
            textFactory.PunchRoundText(gameRound);
        }
        else if (gameRound == 2 && matchDigit < 10) {
            matchDigit = 50;
            gameRound = 3;
            gameRoundLabel.text = gameRound.ToString();
            MonoSingleton<ScoreManager>.Instance.Round = gameRound;
            clearBoardAndNewCoins();
            textFactory.PunchRoundText(gameRound);
        }
        else if (gameRound == 3 && matchDigit > 300) {
            gameRound = 4;
            gameRoundLabel.text = gameRound.ToString();
            MonoSingleton<ScoreManager>.Instance.Round = gameRound;
            matchDigit -= 40;
            clearBoardAndNewCoins();
            
            textFactory.PunchRoundText(gameRound);
        }
        else if (gameRound == 4 && matchDigit < 50) {
            matchDigit = 100;
            gameRound = 5;
            gameRoundLabel.text = gameRound.ToString();
            MonoSingleton<ScoreManager>.Instance.Round = gameRound;
            clearBoardAndNewCoins();
            textFactory.PunchRoundText(gameRound);
        }
        else if (gameRound == 5 && matchDigit > 600) {
            gameRound = 6;
            gameRoundLabel.text = gameRound.ToString();
            MonoSingleton<ScoreManager>.Instance.Round = gameRound;
            matchDigit -= 80;
            clearBoardAndNewCoins();
            textFactory.PunchRoundText(gameRound);
        }
        else if (gameRound == 6 && matchDigit < 100) {
            matchDigit = 100;
            gameRound = 7;
            roundLabel.text = "Bonus";
            gameRoundLabel.text = "Round";
            clearBoardAndNewCoins();
            textFactory.PunchBonusRoundText();
            int time = 120;
            end = end.AddSeconds(time);
            MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(time);
            timeFactory.CreateAndAnimateBonusTime(time, new Vector3(scoreLabel.transform.position.x + 50, scoreLabel.transform.position.y));
        }
        int rand = UnityEngine.Random.Range(0, 10);
        // If the board has too few pennies for the target's remainder modulo 5, that remainder is
        // replaced by the penny count. Example: rand 8 with one penny on board has remainder 3, so
        // rand becomes 5 + 1 = 6.
        if(coinTotals[1] < rand % 5)
            rand = (rand / 5) * 5 + coinTotals[1];
        // The step below applies after this target is set, so the first target of a game is based
        // on 10.
        matchAmount = matchDigit + rand;
        UpdateLabels();
        if (gameRound == 1)
            matchDigit += 10;
        else if (gameRound == 2)
            matchDigit -= 10;
        else if (gameRound == 3)
            matchDigit += 20;
        else if (gameRound == 4)
            matchDigit -= 20;
        else if (gameRound == 5)
            matchDigit += 40;
        else if (gameRound == 6)
            matchDigit -= 40;
        else if (gameRound == 7)
            matchDigit += 40;
    }
    
    /// <summary>
    /// Backtracking onto chain coin c drops every coin selected after it, subtracts their values
    /// from totalMatched and trims the line to match. Chain A B C D cut back to B leaves A B.
    /// </summary>
    void TruncateCoinList(GameObject c) {
        var coinsToBeRemoved = new List<GameObject>();
        for (int i = touchList.IndexOf(c)+1; i < touchList.Count; i++) {
            coinsToBeRemoved.Add(touchList[i]);
        }
        int j = touchList.IndexOf(c);
        TruncateSelectLineAtIndex(j); 
        
        
        
        touchList.RemoveRange(touchList.IndexOf(c)+1, touchList.Count - touchList.IndexOf(c)-1);
        foreach (var g in coinsToBeRemoved) {
            totalMatched -= g.GetComponent<Coin>().CoinValue;
        }
        UpdateLabels();
    }
    
    void TruncateSelectLineAtIndex (int lineIndex){
        // Positions after lineIndex are removed from the end, keeping the entries up to and
        // including lineIndex.
        for (int i = selectListLocations.Count-1; i > lineIndex; i--){
            
            selectListLocations.RemoveAt(i);
        }
        selectLine.endCap = null;
        selectLine.Resize(selectListLocations.ToArray());
        // With fewer than two points left, the line is resized but not redrawn.
        if (selectListLocations.Count >= 2){
            selectLine.endCap = "RoundEnd";
            selectLine.Draw();
        }
    }
    /// <summary>
    /// Converts both board indices to column and row and allows any of the eight neighbours. From
    /// index 7 (column 2, row 1), index 13 (column 3, row 2) is adjacent, but index 9 (column 4,
    /// row 1) is two columns away.
    /// </summary>
    bool isMoreThanOneSpaceAway(Coin c) {
        var lastIdx = Array.IndexOf(sArray, touchList[touchList.Count - 1].GetComponent<Coin>());
        var thisIdx = Array.IndexOf(sArray, c);
        int lastX = lastIdx % GRID_WIDTH;
        int lastY = lastIdx / GRID_HEIGHT;
        int thisX = thisIdx % GRID_WIDTH;
        int thisY = thisIdx / GRID_HEIGHT;
        if (Mathf.Abs(lastX - thisX) <= 1 && Mathf.Abs(lastY - thisY) <= 1)
            return false;
        return true;
    }
    
    
    /// <summary>
    /// Unity passes true when the app goes to the background and false when it returns. While the
    /// settings or achievements window is open, neither pauses nor resumes the timer here.
    /// </summary>
    void OnApplicationPause(bool pause) {
        if (NGUISettingsMenu.activeSelf || NGUIAchievementsWindow.activeSelf) 
            return;
        PauseGameForMenu(pause);
    }
    
    
}
