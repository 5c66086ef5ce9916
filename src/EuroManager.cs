/*
 * Runs a timed coin-matching game on a 5x5 board: the player taps a coin or drags a chain through
 * neighbouring coins whose values must add up to a target amount in cents. Finger events fill
 * touchList and selectListLocations. OnFingerUp or OnFingerTap then checks the total against
 * matchAmount, and a match flows through CalculateScore, PopOffCoinAndReplace and
 * SetNewMatchAmount, which also advances the rounds and rebuilds the board. A single deadline,
 * end, is moved by every bonus and penalty and polled by TimerCountdown, while scoreTicker eases
 * the shown score toward the real one. Start lays out the coin boxes and calls SetupGame, which
 * RestartGame repeats after destroying the old coins.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Vectrosity;
using System;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Other managers are reached through MonoSingleton&lt;T&gt;.Instance, the same base this class
/// derives from.
/// </summary>
public sealed class EuroManager : MonoSingleton<EuroManager> {
	
	/// <summary>
	/// Set by a pause or by GameOver and cleared by SetupGame or a resume; every finger handler
	/// ignores input while it is set, and the running countdown exits on its next check.
	/// </summary>
	public bool bMenuUp{
		get;
		private set;
	}

	public Coin[] coinPrefabs;
	public LayerMask coinLayer;

	public GameObject NGUIPanel;
	public GameObject NGUICoinBox;
	public GameObject NGUIGameOverBtn;
	public GameObject NGUIResultsScreen;
	public GameObject NGUIForegroundPanel;

	/// <summary>
	/// The 25 board slots in row-major order, so slot i sits in column i % 5 and row i / 5. A
	/// popped coin's slot is overwritten with its replacement at once, before the pop animation
	/// ends.
	/// </summary>
	private Coin[] sArray = new Coin[25];

	public UILabel timeLabel;
	public UILabel scoreLabel;
	public UILabel matchAmtLabel;
	public UILabel currentTotalLabel;

	public Material lineMaterial; 
	public Texture2D lineCap;
	private VectorLine selectLine;
	
	const int GRID_WIDTH = 5;
	const int GRID_HEIGHT = 5;

	private int score = 0;
	private int matchAmount = 0;
	private int totalMatched = 0;
	/// <summary>
	/// Base of the next target: SetNewMatchAmount adds 0 to 9 to it, then steps it up or down by
	/// round, and the round changes when it passes a limit.
	/// </summary>
	private int matchDigit = 10;

	/// <summary>
	/// The score shown on screen, which scoreTicker moves toward score one point per tick.
	/// </summary>
	private int tickerScore = 0;
	private int scorePerTick = 0;
	private float scoreTickInterval = 0.0f;

	private int gameRound = 0;
	public UILabel roundLabel;
	public UILabel gameRoundLabel;

	/// <summary>
	/// Number of 100-point steps of score already rewarded with time, so each step pays its 3
	/// seconds only once.
	/// </summary>
	private int scoreBonusTime = 0;
	private bool bGameOver = false;
	
	/// <summary>
	/// Count of each denomination on the board, keyed by value in cents; getNewCoin and
	/// SetNewMatchAmount read it to keep small amounts payable.
	/// </summary>
	private Dictionary<int, int> coinTotals = new Dictionary<int,int>();
	
	/// <summary>
	/// The current chain in the order it was touched; selectListLocations holds the matching
	/// positions, index for index, for the drawn line.
	/// </summary>
	private List<GameObject> touchList = new List<GameObject>();
	private List<Vector3> selectListLocations = new List<Vector3>();
	
	private TimeSpan pauseTime;
	/// <summary>
	/// Shared deadline. Bonuses push it later and each tapped coin pulls it one second earlier.
	/// </summary>
	private DateTime end;
	/// <summary>
	/// Generation counters: each new coroutine takes the next number, and an older one stops when
	/// its number no longer matches.
	/// </summary>
	private int countdownRun = 0;
	private int tickerRun = 0;

	public GameObject testSparkle;
	public GameObject testTimeEfx;
	public Coin bonusCoinPrefab;

	private PlusTimeText timeFactory;
	private TextFactory textFactory;

	/// <summary>
	/// Pausing records the time left, because the countdown coroutine exits while bMenuUp is set.
	/// Resuming a paused, running game starts a new countdown from that value, adding one second to
	/// make up for the truncation to whole seconds.
	/// </summary>
	public void PauseGameForMenu(bool pause){
		if(pause){
			bMenuUp =  true;
			pauseTime =  end - System.DateTime.Now;
		}
		else if(bMenuUp && !bGameOver){
			bMenuUp =  false;
			StartCoroutine( TimerCountdown((int)pauseTime.TotalSeconds + 1) );
		}
	}

	public void RestartGame(){

		// Every slot must hold a coin here, which holds once ResetGameBoard has filled all 25.
		foreach (var coin in sArray) {
			Destroy(coin.gameObject);
		}

		// SetupGame starts a fresh countdown and ticker, whose new run numbers make the previous
		// coroutines exit.
		SetupGame();

		MonoSingleton<ScoreManager>.Instance.InitializeScoreObject();

		// Cleared after SetupGame, so input stays blocked until the new board is fully built.
		if(bGameOver){
			bGameOver = false;
		}
		
		NGUITools.SetActive(NGUIGameOverBtn, false);
	}

	GameObject getNewCoin(){

		// Forces a missing denomination back onto the board, checking keys 1, 2, 5, 10 and 20 in
		// turn against prefab indices 0 to 4. Because callers remove the old coin's count first,
		// popping the last coin of a value always brings one back.
		if(coinTotals[1] <= 0){
			return coinPrefabs[0].gameObject;
		}
		if(coinTotals[2] <= 0){
			return coinPrefabs[1].gameObject;
		}
		if(coinTotals[5] <= 0){
			return coinPrefabs[2].gameObject;
		}
		if(coinTotals[10] <= 0){
			return coinPrefabs[3].gameObject;
		}
		if(coinTotals[20] <= 0){
			return coinPrefabs[4].gameObject;
		}

		GameObject newCoin = null;

		// Rounds 1 and 2 roll 0 to 999 against thresholds that shift with matchDigit: digit is 0
		// at matchDigit 10 and 8 at 90.
		if(gameRound == 1 || gameRound == 2){		
			int rand = UnityEngine.Random.Range(0,1000);
			int digit = ((matchDigit/10) - 1);
			
			if(digit <= 8){
				int newStart = 310;
				int newEnd = 250;
				
				int range = newStart - newEnd;
				int newStep = range/3;	
				

				// With range 60 and newStep 20, integer division gives one = 310 - 7*digit, two =
				// one + 230 + 2*digit and five = two + 230 + 2*digit. At digit 0 that is 310, 540
				// and 770; at digit 8 it is 254, 500 and 746.
				int one = ((range/8)*-1) * digit + newStart;
				int two = ((newStep/8)) * digit + newEnd + (-newStep) + one;
				int five = ((newStep/8)) * digit + newEnd + (-newStep) + two;
				
				if(rand <= one){
					// Range(0,2) returns 0 or 1, so this band splits evenly between the first two
					// prefabs.
					newCoin = coinPrefabs[UnityEngine.Random.Range(0,2)].gameObject;
				}
				else if (rand <= two){
					newCoin = coinPrefabs[2].gameObject;
				}
				else if (rand <= five){
					newCoin = coinPrefabs[3].gameObject;
				}
				else{
					newCoin = coinPrefabs[4].gameObject;
				}
			}
			else{		
				if(rand <= 125){
					newCoin = coinPrefabs[0].gameObject;
				}
				else if (rand <= 250){
					newCoin = coinPrefabs[1].gameObject;
				}
				else if (rand <= 500){
					newCoin = coinPrefabs[2].gameObject;
				}
				else if (rand <= 750){
					newCoin = coinPrefabs[3].gameObject;
				}
				else{
					newCoin = coinPrefabs[4].gameObject;
				}
			}
		}
		else if (gameRound == 3 || gameRound == 4){
			int rand = UnityEngine.Random.Range(0, 100);
			if(rand <= 10){
				newCoin = coinPrefabs[0].gameObject;
			}
			else if (rand <= 20){
				newCoin = coinPrefabs[1].gameObject;
			}
			else if (rand <= 40){
				newCoin = coinPrefabs[2].gameObject;
			}
			else if (rand <= 60){
				newCoin = coinPrefabs[3].gameObject;
			}
			else if (rand <= 80){
				newCoin = coinPrefabs[4].gameObject;
			}
			else if (rand <= 100){
				newCoin = coinPrefabs[5].gameObject;
			}
		}
		else if (gameRound >= 5){
			// Rounds 5, 6 and the bonus round add the 1-euro coin, about 4% (rand 96 to 99).
			int rand = UnityEngine.Random.Range(0, 100);
			if(rand <= 8){
				newCoin = coinPrefabs[0].gameObject;
			}
			else if (rand <= 17){
				newCoin = coinPrefabs[1].gameObject;
			}
			else if (rand <= 34){
				newCoin = coinPrefabs[2].gameObject;
			}
			else if (rand <= 51){
				newCoin = coinPrefabs[3].gameObject;
			}
			else if (rand <= 68){
				newCoin = coinPrefabs[4].gameObject;
			}
			else if (rand <= 95){
				newCoin = coinPrefabs[5].gameObject;
			}
			else if (rand <= 100){
				newCoin = coinPrefabs[6].gameObject;
			}
		}
		
		return newCoin;
	}
	
	void AddOrRemoveCoin(int coinValue, bool adding){
		if(adding){
			coinTotals[coinValue]++;
		}
		else{
			coinTotals[coinValue]--;
		}
	}
	
	/// <summary>
	/// Zeroes every count before the 25 new coins are added back, so coinTotals matches the board
	/// exactly. getNewCoin runs inside the loop against the partly built counts, so early coins
	/// fill in missing denominations.
	/// </summary>
	void ResetGameBoard(){
		coinTotals[1] = 0;
		coinTotals[2] = 0;
		coinTotals[5] = 0;
		coinTotals[10] = 0;
		coinTotals[20] = 0;
		coinTotals[50] = 0;
		coinTotals[100] = 0;
		for (int i=0; i < 25; i++) {
			// Slot i is placed at column spacing 142 and row spacing 143. For example, i = 7 gives
			// column 2 and row 1, which is x 360 and y 363.
			GameObject newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((i % GRID_WIDTH) * 142 + 76, (i / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
			newCoin.transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0.0f, 360.0f)));
			newCoin.transform.localScale = new Vector3(1,1,1);
			                                 
			iTween.ShakeScale(newCoin, new Vector3(1.15f, 1.15f, 1), 1);
			
			Coin coinObj = newCoin.GetComponent<Coin>();
			sArray[i] = coinObj;
			AddOrRemoveCoin(coinObj.EuroCoinValue, true);
			
			// Appends the slot index to the clone's name, giving each board coin a distinct name.
			newCoin.name = String.Format("{0}{1}", newCoin.name, i);
			newCoin.transform.parent = this.transform;
		}
	}
	
	/// <summary>
	/// Resets score, target and round state, then builds the board. gameRound and matchDigit must
	/// be set before ResetGameBoard, because getNewCoin reads both.
	/// </summary>
	void SetupGame(){
		score = 0;
		matchAmount = 0;
		totalMatched = 0;
		matchDigit = 10;
		
		UpdateLabels();
		
		gameRound =1;
		roundLabel.text = "Round";
		gameRoundLabel.text = gameRound.ToString();

		scoreBonusTime = 0;

		tickerScore = 0;
		scorePerTick = 1;
		scoreTickInterval = 0.05f;

		bMenuUp = false;

		timeFactory	= this.GetComponent<PlusTimeText>();
		textFactory = this.GetComponent<TextFactory>();
		
		ResetGameBoard();
		
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.gameStartCoinsDropSound);
		
		// 121 seconds so the label first shows 2:00 rather than 1:59 once a few milliseconds have
		// passed.
		StartCoroutine( TimerCountdown (121) );
		StartCoroutine( scoreTicker() );
		// Called after the board exists, because the target's small part is limited by
		// coinTotals[1].
		SetNewMatchAmount();

		textFactory.PunchRoundText(gameRound);
	}
	
	void Start () {
		
		VectrosityEndcap.InitializeEndcap();

		// The background boxes use the same grid formula as the coins, shifted by -360 and -600
		// into the panel's local space.
		for (int i=0; i < 25; i++) {
			GameObject coinBox = NGUITools.AddChild(NGUIPanel, NGUICoinBox);
			coinBox.transform.localPosition = new Vector3((i % GRID_WIDTH) * 142 + 76 - 360, (i / GRID_HEIGHT) * 143 + 220 - 600);
		}
		
		SetupGame();
	}
	
	/// <summary>
	/// Ends the current chain: it empties both lists, removes the line and zeroes the running total
	/// shown.
	/// </summary>
	void ClearCurrentSelections(){
		touchList.Clear();
		selectListLocations.Clear();
		VectorLine.Destroy(ref selectLine);
		totalMatched = 0;
		UpdateLabels();
	}

	/// <summary>
	/// end is the shared deadline. Bonuses and penalties move it directly, so the remaining time is
	/// recomputed every half second rather than counted down. The loop stops without calling
	/// GameOver when a menu is up or a newer countdown has started.
	/// </summary>
	IEnumerator TimerCountdown(int seconds){

		end = System.DateTime.Now.AddSeconds (seconds);
		var ts = end - System.DateTime.Now;
		var run = ++countdownRun;
		
		while(ts.Ticks > 0){
			
			if(bMenuUp || run != countdownRun){
				yield break;
			}
			// Shows m:ss from the remaining span; 75.4 seconds left displays 1:15.
			timeLabel.text = string.Format ("{0}:{1:D2}", ts.Minutes, ts.Seconds);
			yield return new WaitForSeconds(0.5f);
			ts = end - System.DateTime.Now;
		}

		// Reached only when the deadline passes while this loop is still the current one and no
		// menu is up.
		GameOver ();
	}

	/// <summary>
	/// Moves the displayed score toward the real one in about 1.5 s. A gap of 100 waits 0.015 s per
	/// tick. A gap of 10 would wait 0.15 s, so it is capped to 0.08 s. A restart's new ticker ends
	/// this one.
	/// </summary>
	IEnumerator scoreTicker(){
		var run = ++tickerRun;
		while(run == tickerRun){
			if(tickerScore < score){
				scoreTickInterval = 1.5f/(score-tickerScore);
				if (scoreTickInterval > 0.08f){
					scoreTickInterval = 0.08f;
				}
				tickerScore += scorePerTick;
			}
			if(tickerScore > score){
				tickerScore = score;
			}
			UpdateLabels();
			yield return new WaitForSeconds(scoreTickInterval);
		}
	}
	
	/// <summary>
	/// Stores the final score, shows results and saves. It then pauses with bGameOver set, so a
	/// later resume does not restart the countdown.
	/// </summary>
	void GameOver(){
		
		ClearCurrentSelections();
		bGameOver = true;
		MonoSingleton<ScoreManager>.Instance.Score = MonoSingleton<ScoreManager>.Instance.EuroScore = score;
		MonoSingleton<ScoreManager>.Instance.AddGamePlayed();
		MonoSingleton<ResultsManager>.Instance.ShowResultsWindowWithResults (MonoSingleton<ScoreManager>.Instance);
		MonoSingleton<ScoreManager>.Instance.SaveEuroScoreObject();

		PauseGameForMenu(true);
	}
	
	/// <summary>
	/// Casts through every coin on coinLayer under the screen point. A hit counts only when it lies
	/// within the renderer's half-width of the coin's centre, which keeps touches near the edge of
	/// the collider from selecting a coin.
	/// </summary>
	List<RaycastHit> RaycastCoins(Vector3 pos){
		Ray ray = Camera.main.ScreenPointToRay(pos);
		
		RaycastHit[] hits = Physics.RaycastAll(ray, Mathf.Infinity, coinLayer);
		
		List<RaycastHit> coinHits = new List<RaycastHit>();
		
		foreach(var h in hits){
			var gObj = h.collider.gameObject;
			float distance = Vector3.Distance(h.point, gObj.transform.position);
			if(distance < gObj.renderer.bounds.extents.x){
				coinHits.Add(h);
			}
		}
		
		return coinHits;
	}
	
	void UpdateLabels(){
		scoreLabel.text = String.Format("{0}", tickerScore);
		// Amounts are in cents and shown as German-style currency, so 135 displays as 1,35 €.
		matchAmtLabel.text = String.Format(CultureInfo.CreateSpecificCulture("de-DE"), "{0:C}", matchAmount/100.0f);
		currentTotalLabel.text = String.Format(CultureInfo.CreateSpecificCulture("de-DE"), "{0:C}", totalMatched/100.0f);
	}

	/// <summary>
	/// A tap plays a single coin: the same value as the target completes a match, a smaller one
	/// pays that much off the target, and a larger one cancels the chain.
	/// </summary>
	void OnFingerTap(FingerGestures.Events.Tap e){
		
		if(bGameOver || bMenuUp){
			return;
		}
		
		var coinHits = RaycastCoins(e.Position);
		
		foreach(var coinHit in coinHits){
			
			var newRaycastCoin = coinHit.collider.gameObject;
			
			// An untouchable coin, one that is already popping, ends the whole handler, not only
			// this hit.
			if(newRaycastCoin.GetComponent<Coin>().coinCanBeTouched == false){
				return;
			}
			
			int coinValue = newRaycastCoin.GetComponent<Coin>().EuroCoinValue;
			
			//if the tapped Coin is greater than the amount to match, do not allow and 'clear' all touched coins
			if(coinValue > matchAmount){
				ClearCurrentSelections();
				
				MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.noMatchSound);
				return;
			}
			
			//Add to score, remove the coin and Remove matchamount
			if (coinValue == matchAmount){
				// A shiny coin adds 2 on top of what CalculateScore derives from the current
				// touchList.
				if(newRaycastCoin.GetComponent<Coin>().state == CoinState.STATE_SHINY){
					score+= 2;
				}
				
				MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
				MonoSingleton<ScoreManager>.Instance.AddMatchToLargest(matchAmount);
				// Must run before SetNewMatchAmount, whose round change can rebuild the board and
				// move the deadline.
				CalculateScore();
				SetNewMatchAmount();
				
				if(newRaycastCoin.GetComponent<Coin>().state == CoinState.STATE_SHINY){
					PopOffCoinAndReplace(newRaycastCoin, 0.0f, true);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
				else{
					PopOffCoinAndReplace(newRaycastCoin, 0.0f);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
				
				MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.matchedChainSound);
				ClearCurrentSelections();
			}
			else{
				if(newRaycastCoin.GetComponent<Coin>().state == CoinState.STATE_TIME){
					//Time is done on Tap instead of on Match
					end = end.AddSeconds(11);
					timeFactory.CreateAndAnimateBonusTime(10, newRaycastCoin.transform.position);
					MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(10);
				}
				else if(newRaycastCoin.GetComponent<Coin>().state == CoinState.STATE_SHINY){
					score += 4;
				}
				// The target shrinks by the coin's value. With a target of 37, tapping a 20 leaves
				// 17 still to match.
				matchAmount -= coinValue;
				UpdateLabels();
				
				if(newRaycastCoin.GetComponent<Coin>().state == CoinState.STATE_SHINY){
					PopOffCoinAndReplace(newRaycastCoin, 0, true);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
				else{
					PopOffCoinAndReplace(newRaycastCoin, 0);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
			}

			timeFactory.CreateAndAnimateNegativeTime(newRaycastCoin.transform.position);
			// Every tapped coin, matched or partial, costs one second.
			end =  end.AddSeconds (-1);

			MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(1);
			MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(coinValue);
			
			// The tapped coin is reported as a one-element collection, the same form OnFingerUp
			// uses for a chain.
			MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(new List<GameObject>(1){newRaycastCoin});
		}
	}

	/// <summary>
	/// Starts or extends the chain with the coin under the finger. Adjacency is not checked here,
	/// only in OnFingerMove.
	/// </summary>
	void OnFingerDown(FingerGestures.Events.FingerDown e){
		
		if(bGameOver || bMenuUp){
			return;
		}
		
		var coinHits = RaycastCoins(e.Position);
		
		foreach(var coinHit in coinHits){
			var newRaycastCoin = coinHit.collider.gameObject;
			
			if(newRaycastCoin.GetComponent<Coin>().coinCanBeTouched == false){
				return;
			}
			
			// A coin already in the chain is not counted twice in totalMatched.
			if(touchList.Contains(newRaycastCoin) == false){
				touchList.Add(newRaycastCoin);
				totalMatched += newRaycastCoin.GetComponent<Coin>().EuroCoinValue;
				UpdateLabels();
				
				selectListLocations.Add(newRaycastCoin.transform.position);
			}
			
			//if a coin is not currently doing, ITween scale it's not allowed to ITween it untill it's done
			
			if(newRaycastCoin.GetComponent<iTween>() == null){
				iTween.PunchScale(newRaycastCoin, new Vector3(-0.3f, -0.3f, 1), 0.6f);
			}
			
			MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.coinSelectSound);
		}
	}
	
	/// <summary>
	/// Extends the chain through coins next to its last one, and cuts it back when the finger
	/// returns to a coin already in it.
	/// </summary>
	void OnFingerMove(FingerGestures.Events.FingerMove e){
		
		if(bGameOver || bMenuUp){
			return;
		}
		
		var coinHits = RaycastCoins(e.Position);
		
		foreach(var coinHit in coinHits){
			var newRaycastCoin = coinHit.collider.gameObject;
			
			if(newRaycastCoin.GetComponent<Coin>().coinCanBeTouched == false){
				return;
			}
			
			//if the finger is over the last gameobject stop searching for raycast hits
			if(touchList.Count != 0 && newRaycastCoin == touchList[touchList.Count - 1]){
				return;
			}
			
			// Neighbours include diagonals; a jump of two or more columns or rows is ignored.
			if(touchList.Count != 0 && isMoreThanOneSpaceAway(newRaycastCoin.GetComponent<Coin>())){
				return;
			}
			
			// Cutting back leaves this coin as the last entry, so the add below skips it.
			if(touchList.Contains(newRaycastCoin)){
				TruncateCoinList(newRaycastCoin);
				MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.coinDeselectSound);
			}
			
			if(!touchList.Contains(newRaycastCoin)){
				touchList.Add(newRaycastCoin);
				totalMatched += newRaycastCoin.GetComponent<Coin>().EuroCoinValue;
				UpdateLabels();
				
				//if a coin is not currently doing, ITween scale it's not allowed to ITween it untill it's done
				if(newRaycastCoin.GetComponent<iTween>() == null){
					iTween.PunchScale(newRaycastCoin, new Vector3(-0.3f, -0.3f, 1), 0.6f);
				}
				
				selectListLocations.Add(newRaycastCoin.transform.position);
				
				// A line needs two points, so it is created on the second coin.
				if(selectListLocations.Count == 2){
					// A chain cut back to its first coin still holds its old line.
					VectorLine.Destroy(ref selectLine);
					selectLine = new VectorLine("selectLine",selectListLocations.ToArray(), Color.white, lineMaterial, 15.0f, LineType.Continuous, Joins.Weld);
					selectLine.endCap = "RoundEnd";
					selectLine.continuousTexture =  true;
					selectLine.Draw();
				}
				else if (selectListLocations.Count > 2){
					selectLine.endCap = null;
					selectLine.Resize(selectListLocations.ToArray());
					selectLine.endCap = "RoundEnd";
					selectLine.Draw();
				}
				
				MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.coinSelectSound);
			}
		}
	}
	
	/// <summary>
	/// Scores a chain as multiplier times length squared. The multiplier is 1 with no shiny coins
	/// and 2 per shiny coin otherwise, so 4 coins with one shiny give 2 * 16 = 32.
	/// </summary>
	void CalculateScore(){
		
		int shinyBonus = 1;
		
		var bonusList = touchList.FindAll( c=> c.GetComponent<Coin>().state == CoinState.STATE_SHINY );
		
		if(bonusList.Count > 0){
			shinyBonus = 2 * bonusList.Count;
		}
		
		//Two shiny coins will count as 4
		score+= shinyBonus * touchList.Count * touchList.Count;
		UpdateLabels();
		
		// Each 100 points crossed adds 3 seconds. Going from 95 to 230 crosses from step 0 to step
		// 2 and adds 6 seconds.
		int newScoreBonusTime = score/100;
		if(newScoreBonusTime > scoreBonusTime){
			int diff = newScoreBonusTime - scoreBonusTime;
			end = end.AddSeconds(diff * 3);
			MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(diff * 3);
			timeFactory.CreateAndAnimateBonusTime(diff*3, new Vector3(scoreLabel.transform.position.x + 50, scoreLabel.transform.position.y));
			scoreBonusTime += diff;
		}
	}
	
	/// <summary>
	/// Shows the replacement that PopOffCoinAndReplace created inactive in this slot, turning it to
	/// a random angle with a shrink-shake.
	/// </summary>
	void CreateNewCoinFromOld(int sIdx){
		
		GameObject newCoin = sArray[sIdx].gameObject;
		newCoin.SetActive(true);
		newCoin.transform.Rotate(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f)));
		newCoin.transform.localScale = new Vector3(1,1,1);
		iTween.ShakeScale(newCoin, new Vector3(-0.7f, -0.7f, 1), 0.5f);
	}
	
	/// <summary>
	/// Second stage of a pop: squashes the coin and drops it straight down to 5% of the viewport
	/// height at its own x, then hands the same data to DestroyOldCreateNew.
	/// </summary>
	void MoveMeToTheBottom(object o){
		
		Hashtable data = (Hashtable)o;
		
		var obj = (GameObject)data ["obj"];
		
		iTween.ScaleBy(obj, iTween.Hash("amount", new Vector3(0.0f, 0.9f, 0.0f), "time", 1.0f, "easetype", "easeInOutSine", "looptype", "pingPong", "speed", 30.0f));
		
		
		Vector3 viewTransform = Camera.mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.05f));
		viewTransform.x = obj.transform.position.x;
		
		iTween.MoveTo(obj, iTween.Hash(
			"position", viewTransform,
			"time", 0.35f,
			"easetype", "easeInQuad",
			"oncomplete", "DestroyOldCreateNew",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", data));
	}
	
	/// <summary>
	/// Last stage: destroys the popped object and, for board coins only, reveals the slot's
	/// replacement; bonus coins carry createNew false.
	/// </summary>
	void DestroyOldCreateNew(object o){

		Hashtable data = (Hashtable)o;
		
		Destroy((GameObject)data["obj"]);
		
		if((bool)data ["createNew"]){
			CreateNewCoinFromOld((int)data["idx"]);
		}
	}
	
	void PopOffCoinAndReplace(GameObject g, float delay){
		PopOffCoinAndReplace(g, delay, false);
	}
	
	/// <summary>
	/// g must be a coin currently in sArray, because its slot index drives the whole replacement.
	/// The old coin is made untouchable and animated off, while its replacement is registered right
	/// away and stays hidden until the animation ends.
	/// </summary>
	void PopOffCoinAndReplace(GameObject g, float delay, bool withBonus){
		
		int sIdx = Array.IndexOf(this.sArray, g.GetComponent<Coin>());
		
		Vector3 reusablePos = g.transform.position;
		
		g.GetComponent<Coin>().coinCanBeTouched = false;
		// The old value is removed before getNewCoin runs, so a denomination that just left the
		// board can be forced back.
		AddOrRemoveCoin(sArray[sIdx].EuroCoinValue, false);
		
		GameObject newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((sIdx % GRID_WIDTH) * 142 + 76, (sIdx / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
		newCoin.transform.parent = this.transform;
		
		// Kept inactive so it cannot be seen or raycast until DestroyOldCreateNew activates it.
		newCoin.SetActive(false);
		
		Coin coinObj = newCoin.GetComponent<Coin>();
		sArray[sIdx] = coinObj;
		AddOrRemoveCoin(coinObj.EuroCoinValue, true);
		
		Hashtable data = new Hashtable();
		data.Add("obj", g);
		data.Add("idx", sIdx);
		data.Add("createNew", true);
		
		// Lifts the coin 100 units in 0.1 s after its stagger delay, then chains into
		// MoveMeToTheBottom.
		iTween.MoveTo(g, iTween.Hash(
			"position", new Vector3(reusablePos.x, reusablePos.y + 100, reusablePos.z),
			"time", 0.1f,
			"delay", delay,
			"oncomplete", "MoveMeToTheBottom",
			"oncompletetarget", this.gameObject,
			"oncompleteparams", data));
		
		// A shiny pop also launches an extra bonus coin from the slot, rising 250 units while
		// drifting 20 to 74 units left or right.
		if(withBonus){
			GameObject bonusObj;
			
			bonusObj = (GameObject)Instantiate(bonusCoinPrefab.gameObject, new Vector3((sIdx % GRID_WIDTH) * 142 + 76, (sIdx / GRID_HEIGHT) * 143 + 220), Quaternion.identity);
			
			data = new Hashtable();
			data.Add("obj", bonusObj);
			data.Add("idx", sIdx);
			data.Add("createNew", false);
			
			int rand = UnityEngine.Random.Range(20, 75);
			if(UnityEngine.Random.Range(0,2) == 1){
				rand = rand * -1;
			}
			
			Vector3 endPos = new Vector3(bonusObj.transform.position.x + rand, bonusObj.transform.position.y + 250, bonusObj.transform.position.z);
			var moveTotal = endPos - (bonusObj.transform.position);
			
			// Four path points place the bonus coin 30% and then 60% of the way up but only 10%
			// and 50% across, so it rises before it drifts sideways.
			Vector3[] path = new Vector3[4];
			path[0] = bonusObj.transform.position;
			path[1] = new Vector3(bonusObj.transform.position.x + (moveTotal.x * 0.1f), bonusObj.transform.position.y + (moveTotal.y * 0.3f), (moveTotal.z * 0.3f));
			path[2] = new Vector3(bonusObj.transform.position.x + (moveTotal.x * 0.5f), bonusObj.transform.position.y + (moveTotal.y * 0.6f), (moveTotal.z * 0.6f));
			path[3] = endPos;
			iTween.MoveTo(bonusObj, iTween.Hash("path", path, "time", 0.2f, "delay", delay, "oncomplete", "MoveMeToTheBottom", "oncompletetarget", this.gameObject, "oncompleteparams", data));
		}
	}

	/// <summary>
	/// On release, a chain of two or more is checked against the target; a single coin is refused,
	/// since single plays go through OnFingerTap.
	/// </summary>
	void OnFingerUp(FingerGestures.Events.FingerUp e){
		
		if(bGameOver || bMenuUp){
			return;
		}
		
		if(touchList.Count == 1){
			MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.noMatchSound);
			ClearCurrentSelections();
			return;
		}

		//Check if the amounts match
		int checkAmt = touchList.Select(x=> x.GetComponent<Coin>().EuroCoinValue).Sum();
		
		if(checkAmt == matchAmount){
			
			MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
			
			MonoSingleton<ScoreManager>.Instance.AddMatchToLargest(matchAmount);
			MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count);
			MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(checkAmt);
			
			MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(touchList);

			//Set up the score, the next amount to match the coin states to pop off and play the sounds we need		
			CalculateScore();
			
			MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.matchedChainSound);
			
			// Any shiny coin in the chain makes every coin in it pop with a bonus coin and adds
			// extra totals.
			var bonusList = touchList.FindAll( c=> c.GetComponent<Coin>().state == CoinState.STATE_SHINY );
			
			bool shinyBonus = false;
			
			if(bonusList.Count >= 1){
				shinyBonus = true;
				
				MonoSingleton<ScoreManager>.Instance.AddBonusToTotal(touchList.Count);
				MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count);
			}
			
			//sink all coins that were added to the list
			for(int i=0; i < touchList.Count; i++){
				
				var tObj = touchList[i];
				
				// Staggers the pops across 0.15 s in total; a chain of 3 starts at 0, 0.05 and 0.1
				// s.
				float delay = i * (0.15f / touchList.Count);

				if(shinyBonus){
					PopOffCoinAndReplace(tObj, delay, true);
				}
				else{
					PopOffCoinAndReplace(tObj, delay);
				}
			}


			//Check for colection bonuses
			
			var oneList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 1);
			var twoList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 2);
			var fiveList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 5);
			var tenList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 10);
			var twentyList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 20);
			var fiftyList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 50);
			var hundredList = touchList.FindAll(c=> c.GetComponent<Coin>().EuroCoinValue == 100);
			
			int one = oneList.Count;
			int two = twoList.Count;
			int ten = tenList.Count;
			int five = fiveList.Count;
			int twenty = twentyList.Count;
			int fifty = fiftyList.Count;
			int hundred = hundredList.Count;
			
			// Order matches collectionNames, so index i names the denomination that was counted.
			int[] checkForCollection = new int[]{one, two, five, ten, twenty, fifty, hundred};
			
			string[] collectionNames = new string[]{"EURO CENT", "EURO TWO CENT", "EURO FIVE CENT", "EURO TEN CENT", "EURO TWENTY CENT", "EURO FIFTY CENT", "EURO"};
			
			for(int i=0; i < checkForCollection.Length; i++){
				// Five or more coins of one value earn 10 seconds and turn a random normal coin
				// shiny. sArray already holds the replacements, so the shiny coin comes from the
				// new board.
				if(checkForCollection[i] >= 5){
					var rMatchList = sArray.ToList().FindAll( c=> c.state == CoinState.STATE_NORMAL);
					Coin coinToBeSpecial = rMatchList[UnityEngine.Random.Range(0, rMatchList.Count)];
					AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
					
					end = end.AddSeconds(10);
					MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(10);
					timeFactory.CreateAndAnimateBonusTime(10, new Vector3(scoreLabel.transform.position.x + 250, scoreLabel.transform.position.y + 100));

					textFactory.PunchMatchText("5x " + collectionNames[i]);
					
					MonoSingleton<ScoreManager>.Instance.AddFiveTimesMatch();
				}
			}
			
			// A variety match needs at least one coin each of 1, 2, 5, 10 and 20 cents.
			if(one > 0 && ten > 0 && five > 0 && twenty > 0 && two > 0){
				
				int secBonus = 0;
				
				var rMatchList = sArray.ToList().FindAll( c=> c.state == CoinState.STATE_NORMAL);
				Coin coinToBeSpecial = rMatchList[UnityEngine.Random.Range(0, rMatchList.Count)];
				AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
				
				// 5 seconds for the base set, 10 when a 50 is also present, and 15 with both a 50
				// and a 100; a 100 without a 50 still gives 5.
				if(fifty > 0){
					if(hundred > 0){
						secBonus = 15;
					}
					else{
						secBonus = 10;
					}
				}
				else{
					secBonus = 5;
				}

				end = end.AddSeconds(secBonus);
				MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(secBonus);
				timeFactory.CreateAndAnimateBonusTime(secBonus, new Vector3(scoreLabel.transform.position.x + 250, scoreLabel.transform.position.y + 100));

				textFactory.PunchMatchText("VARIETY MATCH!");
				
				MonoSingleton<ScoreManager>.Instance.AddVarietyMatch();
			}
			
			//end of all matches and collection ackowledgments
			
			SetNewMatchAmount();
			ClearCurrentSelections();
		}
		else{
			if(touchList.Count > 0){
				MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.noMatchSound);
			}
			ClearCurrentSelections();
			return;
		}
	}
	
	/// <summary>
	/// Attaches a sparkle or time effect to the coin and then marks the coin's state, which the
	/// scoring and tap handlers read.
	/// </summary>
	void AddEffect(Coin coin, CoinState state){
		
		GameObject effectPrefab = null;
		
		if(state == CoinState.STATE_SHINY){
			effectPrefab = testSparkle;
		}
		else if (state == CoinState.STATE_TIME){
			effectPrefab = testTimeEfx;
		}
		
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.bonusCoinSound, 1.0f);
		GameObject g = (GameObject)Instantiate(effectPrefab, coin.transform.position, Quaternion.identity);
		// A render queue of 4000 draws the effect after materials with lower queue values.
		g.renderer.material.renderQueue = 4000;
		
		var gObjPos = g.transform.position;
		gObjPos.y += 5;
		gObjPos.z = -1;
		g.transform.position = gObjPos;
		// Parented to the coin, so the effect moves with it and is destroyed along with it.
		g.transform.parent = coin.transform;
		
		coin.state = state;
	}
	
	/// <summary>
	/// Picks the next target and handles round changes, each of which rebuilds the board for the
	/// new round.
	/// </summary>
	void SetNewMatchAmount(){
		
		// Rebuilds the whole board but keeps the player's shiny count, placing that many shiny
		// coins again at random normal slots.
		var redoBoard = new Action (() => {
			int numShiny = sArray.ToList().FindAll( c=> c.state == CoinState.STATE_SHINY ).Count;
			
			foreach(var coin in sArray){
				Destroy(coin.gameObject);
			}
			
			ResetGameBoard();
			
			//redo the player's shiny coins
			for(int i=0; i < numShiny; i++){
				var rMatchList = sArray.ToList().FindAll( c=> c.state == CoinState.STATE_NORMAL);
				Coin coinToBeSpecial = rMatchList[UnityEngine.Random.Range(0, rMatchList.Count)];
				AddEffect(coinToBeSpecial, CoinState.STATE_SHINY);
			}
			
			MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.gameStartCoinsDropSound);
		});
		
		const int level1Max = 120;
		
		// Round limits, traced from SetupGame: round 2 starts when matchDigit reaches 130 and
		// drops it to 110; round 3 starts below 10 at 50; round 4 above 300 at 270; round 5 below
		// 50 at 100; round 6 above 600 at 540; and the bonus round below 100 at 100.
		if(gameRound == 1 && matchDigit > level1Max){
			gameRound = 2;
			gameRoundLabel.text = gameRound.ToString();
			MonoSingleton<ScoreManager>.Instance.Round = gameRound;
			matchDigit-=20;
			
			// gameRound and matchDigit are updated before the rebuild, so getNewCoin fills the
			// board with the new round's odds.
			redoBoard();
			
			textFactory.PunchRoundText(gameRound);
		}
		else if(gameRound == 2 && matchDigit < 10 ){
			matchDigit = 50;
			gameRound = 3;
			gameRoundLabel.text = gameRound.ToString();
			MonoSingleton<ScoreManager>.Instance.Round = gameRound;
			
			redoBoard();
			
			textFactory.PunchRoundText(gameRound);
		}
		else if (gameRound == 3 && matchDigit > 300 ){
			
			gameRound = 4;
			gameRoundLabel.text = gameRound.ToString();
			MonoSingleton<ScoreManager>.Instance.Round = gameRound;
			matchDigit-=40;
			
			redoBoard();
			
			textFactory.PunchRoundText(gameRound);
		}
		else if (gameRound == 4 && matchDigit < 50){
			matchDigit = 100;
			gameRound = 5;
			gameRoundLabel.text = gameRound.ToString();
			MonoSingleton<ScoreManager>.Instance.Round = gameRound;
			
			redoBoard();
			
			textFactory.PunchRoundText(gameRound);
		}
		else if (gameRound == 5 && matchDigit > 600){
			gameRound =6;
			gameRoundLabel.text = gameRound.ToString();
			MonoSingleton<ScoreManager>.Instance.Round = gameRound;
			matchDigit-=80;
			
			redoBoard();
			
			textFactory.PunchRoundText(gameRound);
		}
		else if (gameRound == 6 && matchDigit < 100){
			matchDigit = 100;
			gameRound = 7;
			roundLabel.text = "Bonus";
			gameRoundLabel.text = "Round";
			
			redoBoard();
			
			textFactory.PunchBonusRoundText();
			
			// Entering the bonus round adds two minutes to the deadline.
			int time = 120;
			end = end.AddSeconds(time);
			MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(time);
			timeFactory.CreateAndAnimateBonusTime(time, new Vector3(scoreLabel.transform.position.x + 50, scoreLabel.transform.position.y));
		}
		
		//+% chance to have five of a kind
		int rand = UnityEngine.Random.Range(0,10);

		// Limits the target's last digit, modulo 5, to the number of 1-cent coins on the board.
		// With rand 8 and one such coin, 8 % 5 = 3 exceeds 1, so rand becomes 5 + 1 = 6.
		if(coinTotals[1] < (rand%5)){
			rand = ((rand/5) * 5) + coinTotals[1];
		}
		
		// At matchDigit 10 with rand 6, the target is 16 cents.
		matchAmount = matchDigit + rand;
		
		UpdateLabels();
		
		// The step applies after the target is set, so the next call sees the moved value: +10/-10
		// in rounds 1 and 2, ±20 in rounds 3 and 4, ±40 in rounds 5 and 6, and +40 from then on.
		if(gameRound == 1){
			matchDigit+=10;
		}
		else if (gameRound == 2){
			matchDigit-=10;
		}
		
		else if (gameRound == 3){
			matchDigit+=20;
		}
		else if (gameRound == 4){
			matchDigit-=20;
		}
		
		else if (gameRound == 5){
			matchDigit+=40;
		}
		else if (gameRound == 6){
			matchDigit-=40;
		}
		
		else if (gameRound == 7){
			matchDigit+=40;
		}
	}
	
	/// <summary>
	/// Cuts the chain back to c, which stays last. With chain A, B, C, D and a return to B, C and D
	/// are removed and their values subtracted.
	/// </summary>
	void TruncateCoinList(GameObject c){
		
		var truncatedCoins = new List<GameObject>();
		
		for(int i= touchList.IndexOf(c) + 1 ; i < touchList.Count; i++){
			truncatedCoins.Add(touchList[i]);
		}
		
		int tIdx = touchList.IndexOf(c);		
		TruncateSelectLineAtIndex(tIdx);
		
		// Removes every entry after c; the count is the chain length minus c's position minus one.
		touchList.RemoveRange(touchList.IndexOf(c) + 1, (touchList.Count - touchList.IndexOf(c) - 1));
		
		foreach(var tc in truncatedCoins){
			totalMatched -= tc.GetComponent<Coin>().EuroCoinValue;
		}
		UpdateLabels();
	}
	
	/// <summary>
	/// Shortens the line's points to match the chain. Below two points it is resized but not drawn
	/// again.
	/// </summary>
	void TruncateSelectLineAtIndex(int lineIndex){
		//remove all the from our selectListLocations list starting at the end of the list
		for(int i= selectListLocations.Count - 1; i > lineIndex; i--){
			selectListLocations.RemoveAt(i);
		}
		
		selectLine.endCap = null;
		selectLine.Resize(selectListLocations.ToArray());
		
		if(selectListLocations.Count >= 2){
			selectLine.endCap = "RoundEnd";
			selectLine.Draw();
		}
	}
	
	/// <summary>
	/// Compares grid cells of the chain's last coin and the candidate. Last slot 7 (column 2, row
	/// 1) with slot 13 (column 3, row 2) is adjacent, while slot 9 (column 4) is two columns away
	/// and is refused.
	/// </summary>
	bool isMoreThanOneSpaceAway(Coin c){
		
		int lastTouchIdx = System.Array.IndexOf(sArray, touchList[touchList.Count - 1].GetComponent<Coin>());
		int newTouchIdx = System.Array.IndexOf(sArray, c);
		
		int lastColumn = lastTouchIdx % GRID_WIDTH;
		int lastRow = lastTouchIdx / GRID_HEIGHT;
		
		int nextColumn = newTouchIdx % GRID_WIDTH;
		int nextRow = newTouchIdx / GRID_HEIGHT;
		
		if(Mathf.Abs(lastColumn - nextColumn) <= 1 && Mathf.Abs(lastRow - nextRow) <= 1){
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Unity calls this when the app is paused or resumed, which routes through the same pause and
	/// resume path as the menu.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		PauseGameForMenu (pause);
	}
}
