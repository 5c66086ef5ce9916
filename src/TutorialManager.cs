/*
 * Runs a scripted, guided round of a coin-matching board: a 5×5 grid of coins where the player
 * drags a chain of neighbouring coins, or in one step taps single coins, whose values must add up
 * to a target amount. FingerGestures events arrive in OnFingerDown, OnFingerMove, OnFingerUp and
 * OnFingerTap, which build touchList and a parallel list of positions drawn as a Vectrosity line.
 * An exact match flows through CalculateScore, PopOffCoinAndReplace (iTween callbacks animate each
 * coin away and reveal a hidden replacement), the bonus checks, SetNewMatchAmount and nextStep,
 * which advances step so tutorialSteps can rebuild the board with fixed coins and a fixed target.
 * sArray and coinTotals are shared state kept in step by AddOrRemoveCoin, and getNewCoin reads the
 * counts to choose coins. Time bonuses push the deadline in end, which TimerCountdown reads until
 * its expiry calls GameOver to save the score through ScoreManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Vectrosity;
using FingerGestures;

public sealed class TutorialManager : MonoSingleton<TutorialManager> {

	/// <summary>
	/// Cell i of the board sits at column i % GRID_WIDTH and row i / GRID_HEIGHT; with both at 5
	/// the 25 slots fill row by row, so index 12 is column 2, row 2, placed at x = 2*142+76 = 360,
	/// y = 2*143+220 = 506.
	/// </summary>
	private const int GRID_WIDTH = 5;
	private const int GRID_HEIGHT = 5;
	
	/// <summary>
	/// getNewCoin pairs indexes 0, 1 and 2 with the coinTotals keys 1, 5 and 10; rounds 5 and 6
	/// draw from indexes up to 5, so the array needs six entries for them.
	/// </summary>
	public Coin[] coinPrefabs;
	public LayerMask coinLayer;

	public GameObject NGUIPanel;
	public GameObject NGUICoinBox;
	public GameObject NGUIGameOverBtn;
	public GameObject NGUIResultsScreen;
	public GameObject NGUIForegroundPanel;
	public UILabel timeLabel;
	public UILabel movesLabel;
	public UILabel scoreLabel;
	public UILabel matchAmtLabel;
	public UILabel currentTotalLabel;
	
	private int score = 0;
	private int matchAmount = 0;
	private int totalMatched = 0;
	/// <summary>
	/// Base of the next target: SetNewMatchAmount sets matchAmount to this plus 0–9, then moves it
	/// up or down by a round-dependent step; getNewCoin also reads it to shift its coin odds.
	/// </summary>
	private int matchDigit = 10;
	/// <summary>
	/// Points already converted into bonus seconds, kept in whole hundreds so CalculateScore
	/// rewards each 100 points only once.
	/// </summary>
	private int scoreBonusTime = 0;

	/// <summary>
	/// Rounds run 1 to 6 through SetNewMatchAmount; getNewCoin picks its odds table from this
	/// value.
	/// </summary>
	private int gameRound = 1;
	/// <summary>
	/// Tutorial stage, 1 to 5: ResetGameBoard lays out fixed coins for stages 1–4, OnFingerTap only
	/// works in stage 3, and nextStep advances it.
	/// </summary>
	private int step = 1;
	
	
	/// <summary>
	/// fingerDemo shows the hand only while this is true; reaching a two-coin chain or tapping a
	/// coin sets it false.
	/// </summary>
	private bool noDrag = true;
	
	private bool bGameOver = false;
	/// <summary>
	/// Deadline read by TimerCountdown every second; each time bonus extends it with AddSeconds.
	/// </summary>
	private DateTime end;
	
	public GameObject testSparkle;
	public GameObject testTimeEfx;
	
	public Coin bonusCoinPrefab;
	public GameObject finger;
	private GameObject tutfinger;
	
	// Factory to create "plus X time"
	private PlusTimeText timeFactory;
	public Material lineMaterial;
	public Texture2D lineCap;

	public UISprite tutText1;
	public UISprite tutText2;
	public UISprite tutText3;
	public UISprite tutText4;
	public UISprite tutText5;
	public GameObject doneButton;
	
	private VectorLine selectLine;
	private float selectLineSize;
	
	// Array holds references to all coins with their start values
	private Coin[] sArray = new Coin[25];
	/// <summary>
	/// Count of coins of each value (1, 5, 10, 25, 50, 100) on the board, zeroed by ResetGameBoard
	/// and kept in step with sArray by AddOrRemoveCoin; getNewCoin and SetNewMatchAmount read it.
	/// </summary>
	private Dictionary<int,int> coinTotals = new Dictionary<int, int>();
	
	/// <summary>
	/// Coins of the current chain in selection order; selectListLocations holds their positions at
	/// the same indexes and feeds the drawn line.
	/// </summary>
	private List<GameObject> touchList = new List<GameObject>();
	private List<Vector3> selectListLocations = new List<Vector3>();

	
	public void RestartGame()
	{
		// Need to destroy all the previous coins that we have on the screen
		foreach(Coin coin in sArray)
		{	
			// The old coins are destroyed before SetupGame runs, since ResetGameBoard overwrites
			// sArray entries without destroying what was there.
			Destroy(coin.gameObject);
		}

		// SetupGame also sets step back to 1, so a restart replays the tutorial from its first
		// stage.
		SetupGame();
		
		MonoSingleton<ScoreManager>.Instance.InitializeScoreObject();
		if(bGameOver)
		{
			bGameOver = false;
		}
		NGUITools.SetActive(NGUIGameOverBtn, false);
	}
	
	/// <summary>
	/// Selects a new coin based on the number of that coin type we need to get
	/// </summary>
	/// <returns>
	/// Type Coin to add to this object
	/// </returns>
	private GameObject getNewCoin()
	{
		// Before any random roll a missing small coin is forced back: with no 1-value coin
		// counted, prefab 0 is returned, then the 5 and 10 keys likewise. On an empty board the
		// first three cells therefore get prefabs 0, 1 and 2, because each placement is counted
		// before the next call.
		if(coinTotals[1] <= 0)
		{
			return coinPrefabs[0].gameObject;
		}
		
		if(coinTotals[5] <= 0)
		{
			return coinPrefabs[1].gameObject;
		}
		
		if(coinTotals[10] <= 0)
		{
			return coinPrefabs[2].gameObject;
		}

		GameObject objToReturn = null;
		
		if(gameRound == 1 || gameRound == 2)
		{
			int odds = UnityEngine.Random.Range(0, 1000);
			// mdminusone is the tens digit of matchDigit minus one, so the odds below drift only
			// while matchDigit is under 100; from 100 upward the flat four-way table in the else
			// branch applies.
			int mdminusone = (matchDigit / 10) - 1;
			
			if(mdminusone <= 8)
			{
				int baseOdds = 310;
				int spread = baseOdds - 250;
				int third = spread / 3;
				// Thresholds are cumulative cut points on odds 0–999. At matchDigit 10 (mdminusone
				// 0) they are 310, 540 and 770, giving the four prefabs 311, 230, 230 and 229
				// rolls of 1000; at matchDigit 90 (mdminusone 8) they are 254, 500 and 746, so the
				// first prefab loses share to the others.
				int amt = -(spread / 8) * mdminusone + baseOdds;
				int nickel = (third / 8) * mdminusone + (250 - third) + amt;
				int dime = (third / 8) * mdminusone + (250 - third) + nickel;
				
				if(odds <= amt) {
					objToReturn = coinPrefabs[0].gameObject;
				}
				else if(odds <= nickel) {
					objToReturn = coinPrefabs[1].gameObject;
				}
				else if(odds <= dime) {
					objToReturn = coinPrefabs[2].gameObject;
				}
				else {
					objToReturn = coinPrefabs[3].gameObject;
				}
			} else {
				if(odds <= 250) {
					objToReturn = coinPrefabs[0].gameObject;
				}
				else if(odds <= 500) {
					objToReturn = coinPrefabs[1].gameObject;
				}
				else if(odds <= 750) {
					objToReturn = coinPrefabs[2].gameObject;
				}
				else {
					objToReturn = coinPrefabs[3].gameObject;
				}
			}
		}  else if(gameRound == 3 || gameRound == 4) {
			// Random.Range with ints excludes the upper bound, so odds is 0–99: the first band
			// takes 21 values, the next three 20 each and the last 19.
			int odds = UnityEngine.Random.Range(0, 100);

			if(odds <= 20) {
				objToReturn = coinPrefabs[0].gameObject;
			}
			else if(odds <= 40) {
				objToReturn = coinPrefabs[1].gameObject;
			}
			else if(odds <= 60) {
				objToReturn = coinPrefabs[2].gameObject;
			}
			else if(odds <= 80) {
				objToReturn = coinPrefabs[3].gameObject;
			}
			else if(odds <= 100) {
				objToReturn = coinPrefabs[4].gameObject;
			}
		}  else if(gameRound == 5 || gameRound == 6) {
			// Same 0–99 roll split six ways: 18, 17, 17, 17, 16 and 15 values from the first
			// prefab to the sixth.
			int odds = UnityEngine.Random.Range(0, 100);

			if(odds <= 17) {
				objToReturn = coinPrefabs[0].gameObject;
			}
			else if(odds <= 34) {
				objToReturn = coinPrefabs[1].gameObject;
			}
			else if(odds <= 51) {
				objToReturn = coinPrefabs[2].gameObject;
			}
			else if(odds <= 68) {
				objToReturn = coinPrefabs[3].gameObject;
			}
			else if(odds <= 84) {
				objToReturn = coinPrefabs[4].gameObject;
			}
			else if(odds <= 100) {
				objToReturn = coinPrefabs[5].gameObject;
			}
		}

		// Null comes back when gameRound is outside 1–6, since no branch assigns a prefab then.
		return objToReturn;
	}
	
	/// <summary>
	/// Adds the or remove coin.
	/// </summary>
	/// <param name='coinValue'>
	/// Coin value obviously
	/// </param>
	/// <param name='adding'>
	/// if this is true, it's added to the count
	/// </param>
	private void AddOrRemoveCoin (int coinValue, bool adding)
	{
		// coinValue must be one of the six keys ResetGameBoard sets; a value not in the dictionary
		// makes the indexer throw KeyNotFoundException.
		if(adding) {
			coinTotals[coinValue]++;
		} else {
			coinTotals[coinValue]--;	
		}
	}
	
	/// <summary>
	/// Rebuilds all 25 cells for the current tutorial step: named cells get fixed prefabs and stay
	/// live, every other cell gets a getNewCoin draw greyed to 0.4 with its collider disabled, so
	/// raycasts pass it by. Only steps 1–4 assign newCoin, so this must run while step is in that
	/// range, and callers destroy the old coins first.
	/// </summary>
	private void ResetGameBoard ()
	{
		// Counts restart at zero so getNewCoin's top-up rule sees an empty board while the cells
		// are filled.
		coinTotals[1] = 0;
		coinTotals[5] = 0;
		coinTotals[10] = 0;
		coinTotals[25] = 0;
		coinTotals[50] = 0;
		coinTotals[100] = 0;
		
		for(int i=0; i < 25; i++)
		{	
			GameObject newCoin = null;
			tk2dSprite s;
			BoxCollider c;
			if(step == 1)
			{
				// Step 1 lights row 2, columns 1–3 (indexes 11, 12, 13) with prefabs 2, 0 and 1;
				// tutorialSteps sets the target to 16 for this step.
				if(i == 11)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[2].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 12)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[0].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 13)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[1].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else
				{
					newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					s = newCoin.GetComponent<tk2dSprite>();
					c = newCoin.GetComponent<BoxCollider>();
					s.color = new Color(0.4f, 0.4f, 0.4f, 1f);
					c.enabled = false;
				}
			}
			
			if(step == 2)
			{
				// Step 2 lights indexes 3, 7, 11 and 12, which are not one row: 11 and 12 are
				// columns 1–2 of row 2, 7 is column 2 of row 1 and 3 is column 3 of row 0, so a
				// chain through all four needs the diagonal step isMoreThanOneSpaceAway allows.
				if(i == 11 || i == 3)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[2].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 12)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[0].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 7)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[3].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else
				{
					newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					s = newCoin.GetComponent<tk2dSprite>();
					c = newCoin.GetComponent<BoxCollider>();
					s.color = new Color(0.4f, 0.4f, 0.4f, 1f);
					c.enabled = false;				
				}
			}
			
			if(step == 3)
			{
				// Step 3 teaches tapping: index 0 holds a looping, pulsing prefab-0 coin for
				// OnFingerTap, while the dimes at 2, 7, 10, 11 and 12 and the prefab-3 coins at 1,
				// 5 and 6 stay live for dragging.
				if(i == 10 || i == 11 || i == 12 || i == 7 || i == 2)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[2].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 0)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[0].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					iTween.PunchScale(newCoin, iTween.Hash("x", 0.2f, "y", 0.2f, "time", 0.9f, "looptype", iTween.LoopType.loop));
				}
				else if(i == 1 || i == 5 || i == 6)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[3].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else
				{
					newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					s = newCoin.GetComponent<tk2dSprite>();
					c = newCoin.GetComponent<BoxCollider>();
					s.color = new Color(0.4f, 0.4f, 0.4f, 1f);
					c.enabled = false;								
				}
			}
			
			if(step == 4)
			{
				// Step 4 lights all of row 2 (indexes 10–14) and makes the middle coin shiny
				// through AddEffect, which sets its state before the coin is stored.
				if(i == 10 || i == 12)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[2].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 11 || i == 14)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[0].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
				}
				else if(i == 13)
				{
					newCoin = (GameObject)Instantiate(coinPrefabs[3].gameObject, new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					Coin thisC = newCoin.GetComponent<Coin>();
					AddEffect(thisC, CoinState.STATE_SHINY); 
				}
				else
				{
					newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((i%GRID_WIDTH)*142 + 76, (i/GRID_HEIGHT)*143 + 220), Quaternion.identity);
					s = newCoin.GetComponent<tk2dSprite>();
					c = newCoin.GetComponent<BoxCollider>();
					s.color = new Color(0.4f, 0.4f, 0.4f, 1f);
					c.enabled = false;									
				}
			}
			
			newCoin.transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
			newCoin.transform.localScale = new Vector3(1f, 1f, 1f);
			
			// Save the coin reference
			Coin coin = newCoin.GetComponent<Coin>();
			// The Coin is stored at index i, the index isMoreThanOneSpaceAway and
			// PopOffCoinAndReplace later recover with Array.IndexOf.
			sArray[i] = coin;

			// Counted at once, so getNewCoin calls for later cells in this loop see it.
			AddOrRemoveCoin(coin.CoinValue, true);
			
			// For debug
			newCoin.name = string.Format("{0}{1}", newCoin.name, i);
			
			// Make the new coin a child of the parent
			newCoin.transform.parent = this.transform;
			
		}
	}
	
	/// <summary>
	/// Resets score, target and round counters, builds the board and hands control to tutorialSteps
	/// for step 1; UpdateLabels can run before the board exists because it only reads counters.
	/// </summary>
	private void SetupGame ()
	{
		score = 0;
		matchAmount = 0;
		totalMatched = 0;
		matchDigit = 10;
		scoreBonusTime = 0;
		
		UpdateLabels();

		gameRound = 1;
		step = 1;
		
		selectLineSize = 15f;
		// Line width scales with screen width against a 480-pixel base: on a 960-wide screen, 15
		// becomes 30.
		selectLineSize = selectLineSize * (Screen.width/480f);
		
		// Get a factory object
		this.timeFactory = GetComponent<PlusTimeText>();
		
		ResetGameBoard();
		
		// Play the falling coins effect
		MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.gameStartCoinsDropSound);
		
		// tutorialSteps replaces the zero matchAmount set above with the step-1 target.
		tutorialSteps();
	}
	
	// Use this for initialization
	void Start () {
		// Runs before SetupGame and before OnFingerMove first sets a line's endCap to RoundEnd.
		VectrosityEndcap.InitializeEndcap();
		// Make the 2D Display coins
		for(int i=0; i < 25; i++)
		{
			GameObject go = NGUITools.AddChild(NGUIPanel, NGUICoinBox);
			// Background boxes use the coins' grid formula shifted by -360 and -600 into the
			// panel's local space; index 0 lands at (-284, -380).
			go.transform.localPosition = new Vector3((i%GRID_WIDTH)*142 + 76 - 360, (i/GRID_HEIGHT)*143 + 220 - 600);
		}
		
		SetupGame();
	}
	
	/// <summary>
	/// Drops the chain and its line and zeroes the running total; matchAmount is left alone, so the
	/// target survives a failed chain.
	/// </summary>
	private void ClearCurrentSelections ()
	{
		touchList.Clear();
		selectListLocations.Clear();
		
		VectorLine.Destroy(ref selectLine);
		
		totalMatched = 0;
		
		UpdateLabels();
	}
	
	private IEnumerator TimerCountdown ()
	{
		// Two minutes from when the coroutine starts; bonuses elsewhere push end later while this
		// loop runs.
		end = DateTime.Now.AddMinutes(2);
		TimeSpan timeRemaining;
		do
		{
			timeRemaining = end - DateTime.Now;
			
			// end is re-read on every pass, so seconds added after the start count; once the span
			// is zero or negative, GameOver runs once and the loop ends.
			if(timeRemaining.Ticks <= 0)
			{
				GameOver();
				break;
			}
			// Minutes and zero-padded seconds: 65 seconds left reads 1:05.
			timeLabel.text = string.Format("{0}:{1:D2}", timeRemaining.Minutes, timeRemaining.Seconds);
			yield return new WaitForSeconds(1f);
		} while(true);
	}
	
	/// <summary>
	/// Clears any half-built chain, blocks input through bGameOver (checked by all four finger
	/// handlers), shows the game-over button and saves the score.
	/// </summary>
	private void GameOver()
	{
		// Clear out the last batch of selections
		ClearCurrentSelections();
		
		bGameOver = true;
		NGUITools.SetActive(NGUIGameOverBtn, true);
		
		// Save score, back in main menu
		MonoSingleton<ScoreManager>.Instance.Score = score;
		MonoSingleton<ScoreManager>.Instance.AddGamePlayed();
		MonoSingleton<ScoreManager>.Instance.DataToLog();
		MonoSingleton<ScoreManager>.Instance.SaveScoreObject();
	}
	
	private List<RaycastHit> RaycastCoins (Vector3 pos)
	{
		// RaycastAll returns every collider on the coin layer under the point, not only the
		// nearest.
		Ray ray = Camera.main.ScreenPointToRay(pos);
		RaycastHit[] results = Physics.RaycastAll(ray, float.PositiveInfinity, coinLayer.value);
		
		List<RaycastHit> resultList = new List<RaycastHit>();
		
		foreach(RaycastHit hit in results) {
			GameObject objHit = hit.collider.gameObject;
			
			float dist = Vector3.Distance(hit.point, objHit.transform.position);
			
			// A hit is kept only when it lies closer to the coin's centre than half its rendered
			// width on x, trimming the box collider's corners to roughly a circle.
			if(dist < objHit.renderer.bounds.extents.x) {
				
				resultList.Add(hit);
			}
		}
		
		return resultList;
	}
	
	private void UpdateLabels ()
	{
		scoreLabel.text = string.Format("{0}", score);
		// Amounts are held as whole hundredths and shown as currency: 46 becomes 0.46 in the
		// current culture's format.
		matchAmtLabel.text = string.Format("{0:C}", matchAmount / 100f);
		currentTotalLabel.text = string.Format("{0:C}", totalMatched / 100f);
	}
	
	private void OnFingerTap(FingerGestures.Events.Tap e) {
		
		// Prevent any actions if the game is over
		if(bGameOver || step !=3 || matchAmount == 20) return;
		
		List<RaycastHit> hits = RaycastCoins(e.Position);
		
		foreach(RaycastHit hit in hits) {
			GameObject objHit = hit.collider.gameObject;
			// A coin already popping has coinCanBeTouched false; hitting one ends the whole
			// handler.
			if(!objHit.GetComponent<Coin>().coinCanBeTouched) return;
			
			int coinAmt = objHit.GetComponent<Coin>().CoinValue;
			
			// Only a value-1 coin no larger than the target goes on; any other tap drops the
			// current selection and ends the handler.
			if(coinAmt > matchAmount || coinAmt != 1)
			{
				// Clear out the existing coin selections
				ClearCurrentSelections();
				
				return;	
			}
			
			// Equality only arises here when matchAmount is 1; then the tap scores like a finished
			// chain, draws a new target and clears the chain.
			if(coinAmt == matchAmount)
			{
				MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
				
				if(objHit.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
					score+=2;
				}
				
				// Do something about incrementing the score
				CalculateScore();
				
				SetNewMatchAmount();
				if(objHit.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
					PopOffCoinAndReplace(objHit, 0, true);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				} else {
					PopOffCoinAndReplace(objHit, 0);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
				ClearCurrentSelections();
			} else {
				// Otherwise the tap subtracts the coin from the target (21 becomes 20 in step 3),
				// removes the demo hand and clears noDrag.
				Destroy(tutfinger);
				noDrag = false;
			
				if(objHit.GetComponent<Coin>().state == CoinState.STATE_TIME)
				{
					// Adds the 10 seconds that the text shown and the score object record.
					end = end.AddSeconds(10);
					timeFactory.CreateAndAnimateBonusTime(10, objHit.transform.position);
					
					MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(10);
					
				} else if(objHit.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
					// A shiny coin earns 4 points when tapped toward the target, against 2 on the
					// exact-match path above.
					score+=4;	
				}
				
				matchAmount -= coinAmt;
				UpdateLabels();
				
				// Pop the dude off
				if(objHit.GetComponent<Coin>().state == CoinState.STATE_SHINY) {
					PopOffCoinAndReplace(objHit, 0, true);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				} else {
					PopOffCoinAndReplace(objHit, 0);
					MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinClickSound);
				}
			}
			
			// Statistics are recorded per tapped coin on either path; the list wraps the single
			// coin for AddCoinTypesCollected.
			MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(1);
			MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(coinAmt);
			MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(new List<GameObject>(1){objHit});
		}
	}
	
	/// <summary>
	/// Starts or extends the chain with the coin under the finger; a coin already in the chain is
	/// not added again but still pulses and plays the select sound. No line is made here:
	/// OnFingerMove creates it once two positions exist.
	/// </summary>
	private void OnFingerDown (FingerGestures.Events.FingerDown e) {
		
		// Prevent any actions if the game is over
		if(bGameOver) return;
		

		List<RaycastHit> hits = RaycastCoins(e.Position);
		
		foreach(RaycastHit hit in hits) {
			GameObject objHit = hit.collider.gameObject;
			
			if(!objHit.GetComponent<Coin>().coinCanBeTouched) return;
			
			if(!touchList.Contains(objHit))
			{
				touchList.Add(objHit);

				totalMatched += objHit.GetComponent<Coin>().CoinValue;
				
				UpdateLabels();	
				
				selectListLocations.Add(objHit.transform.position);
			}
			

			// PunchScale only starts when no iTween is on the coin, so repeated touches do not
			// stack tweens on one object.
			if(objHit.GetComponent<iTween>() == null) {
				iTween.PunchScale(objHit, new Vector3(-0.3f, -0.3f, 1f), 0.6f);
			}
			
			
			MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinSelectSound);
		}
	}
	
	private void OnFingerMove(FingerGestures.Events.FingerMove e) {
		
		// Prevent any actions if the game is over
		if(bGameOver) return;

		
		List<RaycastHit> hits = RaycastCoins(e.Position);
		
		foreach(RaycastHit hit in hits) {
			GameObject objHit = hit.collider.gameObject;
			
			if(!objHit.GetComponent<Coin>().coinCanBeTouched) return;
			
			// Hovering over the chain's last coin does nothing, so a finger resting on a coin
			// across moves is neither re-added nor truncated.
			if(touchList.Count != 0 && objHit == touchList[touchList.Count - 1])
			{
				return;	
			}
			
			// A coin more than one cell from the chain's last coin, diagonals counting as one, is
			// ignored so the chain stays connected.
			if(touchList.Count != 0 && isMoreThanOneSpaceAway(objHit.GetComponent<Coin>()))
			{
				return;	
			}
			
			// Moving back onto a coin already in the chain cuts everything after it: A-B-C-D
			// returning to B leaves A-B.
			if(touchList.Contains(objHit)) {
				TruncateCoinList(objHit);
				MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinDeselectSound);
			} else if(!touchList.Contains(objHit)) {
				touchList.Add(objHit);
				totalMatched += objHit.GetComponent<Coin>().CoinValue;
				
				UpdateLabels();
				
				if(objHit.GetComponent<iTween>() == null) {
					iTween.PunchScale(objHit, new Vector3(-0.3f, -0.3f, 1f), 0.6f);
				}
				
				// Add the it's location to the list
				selectListLocations.Add(objHit.transform.position);
				
				// A line needs two points, so it is created when the second position arrives and
				// resized as further ones are added.
				if(selectListLocations.Count == 2)
				{
					// A chain cut back to its first coin still holds its old line.
					VectorLine.Destroy(ref selectLine);
					selectLine = new VectorLine("selectLine", selectListLocations.ToArray(), Color.white, lineMaterial, selectLineSize, LineType.Continuous, Joins.Weld);
					selectLine.endCap = "RoundEnd";
					selectLine.continuousTexture = true;
					selectLine.Draw();
					noDrag = false;
				}
				else if (selectListLocations.Count > 2)
				{
					// The cap is cleared before Resize and restored afterwards, the same sequence
					// TruncateSelectLineAtIndex uses.
					selectLine.endCap = null;
					selectLine.Resize(selectListLocations.ToArray());
					selectLine.endCap = "RoundEnd";
					selectLine.Draw();
				}
				
				MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.coinSelectSound);
				
			}
        }
		
	}

	/// <summary>
	/// Scores the chain in touchList, so it must run before ClearCurrentSelections. Points are
	/// multiplier times chain length squared, the multiplier starting at 1 and rising by 1 per
	/// shiny coin: three coins with one shiny give 2*3*3 = 18. Each time coin adds 10 seconds plus
	/// the chain length.
	/// </summary>
	private void CalculateScore ()
	{
		int multiplier = 1;
		
		foreach(GameObject g in touchList) {
			CoinState cs = g.GetComponent<Coin>().state;
			if (cs== CoinState.STATE_TIME) {
				// Add count + 10 seconds to the total time
				int secsToAdd = 10 + touchList.Count;
				end = end.AddSeconds(secsToAdd);
				timeFactory.CreateAndAnimateBonusTime(secsToAdd, g.transform.position);
				
				MonoSingleton<ScoreManager>.Instance.AddExtraTimeToScoreObj(secsToAdd);
				
			} else if (cs == CoinState.STATE_SHINY) {
					multiplier++;	
			}
		}
		
		score += (multiplier * (touchList.Count * touchList.Count));
		
		// This is to sort out if we get extra time bonus scores
		if((score - scoreBonusTime) > 100)
		{
			int timeBonus = (score - scoreBonusTime) / 100;
			
			end = end.AddSeconds(timeBonus * 3);
			timeFactory.CreateAndAnimateBonusTime(timeBonus * 3, new Vector3(scoreLabel.transform.position.x + 50 , scoreLabel.transform.position.y));
			
			scoreBonusTime += (timeBonus * 100);
			Debug.Log(timeBonus);
		}
		
		UpdateLabels();
	}
	
	/// <summary>
	/// Reveals the replacement PopOffCoinAndReplace stored at this index while hidden: it is
	/// reactivated with a fresh random spin, scale 1 and a shake. It acts on whatever coin sArray
	/// holds at that index when the tween ends.
	/// </summary>
	private void CreateNewCoinFromOld (int sIdx)
	{
		// alters the existing coin
		GameObject coinFromA = sArray[sIdx].gameObject;
		
		// reset the old coin
		coinFromA.SetActive(true);
		coinFromA.transform.Rotate(new Vector3(0, 0, UnityEngine.Random.Range(0f, 360f)));
		coinFromA.transform.localScale = new Vector3(1f, 1f, 1f);
		iTween.ShakeScale(coinFromA, new Vector3(-0.7f, -0.7f, 1f), 0.5f);
	}

	/// <summary>
	/// Second leg of the pop animation, called by iTween with the hashtable from
	/// PopOffCoinAndReplace: the coin pulses in y and falls in its own column to 5% up the viewport
	/// over 0.35 s, then DestroyOldCreateNew receives the same hashtable.
	/// </summary>
	void MoveMeToTheBottom ( object o )
	{
		Hashtable ht = (Hashtable)o;
		GameObject g = (GameObject)ht["obj"];
		
		iTween.ScaleBy(g, iTween.Hash("amount", new Vector3(0,0.9f,0), "time", 1f, "easetype", "easeInOutSine", "looptype", "pingPong", "speed", 30f));
		
		// Get the world position of the bottom of the screen so we know where to move to
		Vector3 viewPos = Camera.mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.05f));
		viewPos.x = g.transform.position.x;
		
		iTween.MoveTo(g, iTween.Hash("position", viewPos, "time", (0.35f), "easetype", "easeInQuad", "oncomplete", "DestroyOldCreateNew", "oncompletetarget", this.gameObject, "oncompleteparams", ht));
	}
	
	/// <summary>
	/// Final leg: destroys the animated coin and, only when createNew is true, reveals the hidden
	/// replacement; bonus coins pass false and just disappear.
	/// </summary>
	void DestroyOldCreateNew ( object o )
	{
		Hashtable ht = (Hashtable)o;
		Destroy((GameObject)ht["obj"]);	
		if((bool)ht["createNew"]){
			CreateNewCoinFromOld((int)ht["idx"]);	
		}
	}
	
	// This is a wrapper to avoid re-writing all the areas that are not in the "bonus" context
	private void PopOffCoinAndReplace(GameObject g, float delay){
		PopOffCoinAndReplace(g, delay, false);	
	}
	
	// This puts the coin on the bottom
	private void PopOffCoinAndReplace (GameObject g, float delay, bool withBonus)
	{
		// g must be the coin currently stored in sArray, since its cell is found by reference.
		int index = Array.IndexOf(sArray, g.GetComponent<Coin>());

		Vector3 oldPos = g.transform.position;
		
		// Remove the interactivity, looks bad
		g.GetComponent<Coin>().coinCanBeTouched = false;
		
		// We have to set the value BEFORE it's destroyed
		AddOrRemoveCoin(sArray[index].CoinValue, false);
		
		// The old coin is uncounted first, so getNewCoin sees its value missing: popping the only
		// coin counted under key 1 makes the replacement prefab 0. The replacement stays inactive
		// until the old coin's animation finishes.
		GameObject newCoin = (GameObject)Instantiate(getNewCoin(), new Vector3((index%GRID_WIDTH)*142 + 76, (index/GRID_HEIGHT)*143 + 220), Quaternion.identity);	
		newCoin.transform.parent = this.transform;
		newCoin.SetActive(false);
				
		Coin c = newCoin.GetComponent<Coin>();
		
		sArray[index] = c;
		
		AddOrRemoveCoin(c.CoinValue, true);
		
		Hashtable hashOld = new Hashtable();
		hashOld.Add("obj", g);
		hashOld.Add("idx", index);
		hashOld.Add("createNew", true);
		
		// After the stagger delay the departing coin rises 100 units in 0.1 s, then iTween calls
		// MoveMeToTheBottom on this object with hashOld.
		g.layer = 11;
		iTween.MoveTo(g, iTween.Hash("position", new Vector3(oldPos.x,oldPos.y+100,oldPos.z), "time", (0.1f), "delay", delay, "oncomplete", "MoveMeToTheBottom", "oncompletetarget", this.gameObject, "oncompleteparams", hashOld));
		
		if(withBonus)
		{
			// With a shiny coin in the chain an extra bonus coin springs from the cell, drifting
			// 20–74 units left or right and 250 up along a four-point path before falling like the
			// others; createNew false keeps it from revealing anything.
			GameObject newBonusCoin = (GameObject)Instantiate(bonusCoinPrefab.gameObject, new Vector3((index%GRID_WIDTH)*142 + 76, (index/GRID_HEIGHT)*143 + 220), Quaternion.identity);

			hashOld = new Hashtable();
			hashOld.Add("obj", newBonusCoin);
			hashOld.Add("idx", index);
			hashOld.Add("createNew", false);
			
			int xCoordShift = UnityEngine.Random.Range(20,75);
			
			if(UnityEngine.Random.Range(0,2) == 1) {
				xCoordShift *= -1;
			}

			Vector3 endLoc = new Vector3(newBonusCoin.transform.position.x + xCoordShift, newBonusCoin.transform.position.y + 250, newBonusCoin.transform.position.z);

			Vector3 diff = endLoc - newBonusCoin.transform.position;
			Vector3[] bonusSpline = new Vector3[]{newBonusCoin.transform.position,
											new Vector3(newBonusCoin.transform.position.x + (diff.x * 0.1f),
														newBonusCoin.transform.position.y + (diff.y * 0.3f),
														(diff.z*0.3f)),
											new Vector3(newBonusCoin.transform.position.x + (diff.x * 0.5f),
														newBonusCoin.transform.position.y + (diff.y * 0.6f),
														(diff.z*0.6f)),
											endLoc};
			
			newBonusCoin.layer = 11;
			iTween.MoveTo(newBonusCoin, 
						iTween.Hash("path", bonusSpline, 
									"time", (0.2f), 
									"delay", delay, 
									"oncomplete", "MoveMeToTheBottom", 
									"oncompletetarget", this.gameObject, 
									"oncompleteparams", hashOld));
		}
		// End bonus stuff
		
	}
	
	/// <summary>
	/// Settles the chain on release: one-coin chains are dropped, and otherwise only a sum exactly
	/// equal to matchAmount scores; anything else clears the chain and keeps the target.
	/// </summary>
	private void OnFingerUp(FingerGestures.Events.FingerUp e) {
		
		// Prevent any actions if the game is over
		if(bGameOver) return;

		
		if(touchList.Count == 1)
		{
			ClearCurrentSelections();
			return;	
		}

		// Add up all the coins, if it's the right total we add some stuff
        int coinSum = touchList.Select(x => x.GetComponent<Coin>().CoinValue).Sum();
		
		if(coinSum == matchAmount) {
			
			MonoSingleton<ScoreManager>.Instance.LastAmountCollected = matchAmount;
			MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count);
			MonoSingleton<ScoreManager>.Instance.AddAmountToTotal(coinSum);
			MonoSingleton<ScoreManager>.Instance.AddCoinTypesCollected(touchList);
			
			// Do something about incrementing the score
			CalculateScore();
			
			
			MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.matchedChainSound);
			
			// Are we doing the bonus thing or not
			bool hasBonusCoins = touchList.FindAll(c => c.GetComponent<Coin>().state == CoinState.STATE_SHINY).Count >= 1;
			if (hasBonusCoins) {
				// Shiny chains also log a bonus, and AddNumCoinsToTotal runs a second time with
				// the same count.
				MonoSingleton<ScoreManager>.Instance.AddBonusToTotal(touchList.Count);
				MonoSingleton<ScoreManager>.Instance.AddNumCoinsToTotal(touchList.Count);
			}
			
			
			
			
			for(int i=0; i < touchList.Count; i++)
			{
				GameObject coin = touchList[i];
				// Pops are staggered across 0.15 s whatever the length: four coins start at 0,
				// 0.0375, 0.075 and 0.1125 s.
				float delayToWait = i * (0.15f / touchList.Count);
				if (hasBonusCoins) {
					PopOffCoinAndReplace(coin, delayToWait,true);
				} else {
					PopOffCoinAndReplace(coin, delayToWait);
				}
			}
			
			// We use this to update the score properly
			
			List<GameObject> nickels = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 5);
			List<GameObject> dimes = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 10);
			List<GameObject> pennies = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 1);
			List<GameObject> quarters = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 25);
			List<GameObject> halves = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 50);
			List<GameObject> doublehalves = touchList.FindAll(c => c.GetComponent<Coin>().CoinValue == 100);

			int dimeCount		= dimes.Count;
			int nickelCount 	= nickels.Count;
			int pennyCount 		= pennies.Count;
			int quarterCount	= quarters.Count;
			int halvesCount		= halves.Count;
			int doublehalvesCount = doublehalves.Count;

			// Five or more coins of one kind
			if(dimeCount >= 5 || nickelCount >= 5 || pennyCount >= 5 || quarterCount >=5 || halvesCount >= 5 || doublehalvesCount >= 5)
			{
				List<Coin> potentialSpots = sArray.ToList().FindAll(c => c.state == CoinState.STATE_NORMAL);
				Coin spotToChange = potentialSpots[UnityEngine.Random.Range(0, potentialSpots.Count)];
				AddEffect(spotToChange, CoinState.STATE_SHINY);

				end = end.AddSeconds(10);
				timeFactory.CreateAndAnimateBonusTime(10, new Vector3(scoreLabel.transform.position.x + 250 , scoreLabel.transform.position.y + 100));
			}
			
			// At least one penny, nickel, dime and quarter
			if(dimeCount > 0 && nickelCount > 0 && pennyCount > 0 && quarterCount > 0)
			{
				int bonusTime = 0;
				
				List<Coin> potentialSpots = sArray.ToList().FindAll(c => c.state == CoinState.STATE_NORMAL);
				Coin spotToChange = potentialSpots[UnityEngine.Random.Range(0, potentialSpots.Count)];
				AddEffect(spotToChange, CoinState.STATE_SHINY);
				if(halvesCount > 0)
				{
					if(doublehalvesCount > 0)
					{
						bonusTime = 15;
					}
					else
					{
						bonusTime = 10;
					}
				}
				else
				{
					bonusTime = 5;		
				}
				
				end = end.AddSeconds(bonusTime);
				timeFactory.CreateAndAnimateBonusTime(bonusTime, new Vector3(scoreLabel.transform.position.x + 200 , scoreLabel.transform.position.y + 100));
			}
		
			// SetMatch Amount should only move to the next round after we're done dropping everything in
			SetNewMatchAmount();
			ClearCurrentSelections();
			// nextStep waits 1 s and advances the tutorial, whose steps 2–4 overwrite the target
			// SetNewMatchAmount just drew.
			StartCoroutine(nextStep());
		}
		else
		{
			ClearCurrentSelections();
			return;	
		}
	}
	
	/// <summary>
	/// Attaches a particle prefab and sets the coin's state; only STATE_SHINY and STATE_TIME have
	/// an effect assigned. The effect is raised 5 units and parented to the coin, so it follows the
	/// coin and is destroyed with it.
	/// </summary>
	private void AddEffect (Coin c, CoinState cs)
	{
		GameObject efx = null;
		if(cs == CoinState.STATE_SHINY)
		{
			efx = testSparkle;	
		} else if(cs == CoinState.STATE_TIME) {
			efx = testTimeEfx;	
		}
		
		MonoSingleton<AudioManager>.Instance.PlaySound(MonoSingleton<AudioManager>.Instance.bonusCoinSound, 1f);
		
		GameObject effect = (GameObject)Instantiate(efx, c.transform.position, Quaternion.identity);
		Vector3 pos = effect.transform.position;
		pos.y +=5;
		effect.transform.position = pos;
		effect.transform.parent = c.transform;
		c.state = cs;	
	}

	/// <summary>
	/// Changes round when matchDigit crosses a limit, rebuilding the board on each change, then
	/// sets matchAmount and steps matchDigit for the next call. Rounds 1, 3 and 5 climb by 10, 20
	/// and 40; rounds 2, 4 and 6 fall by the same amounts. Once round 6 drops below 100 the method
	/// returns before touching matchAmount, so the previous target stays.
	/// </summary>
	private void SetNewMatchAmount ()
	{
		int ROUND_ONE_MAXIMUM = 150;
		
		Action roundChangeActions = delegate() {
			
			Debug.Log("Round change to: " + gameRound);
			foreach(Coin coin in sArray)
			{	
				Destroy(coin.gameObject);
			}
			ResetGameBoard();
		};

		// Round 1 uses 10, 20 … 150; the call that finds 160 switches to round 2 at 140, which
		// falls to 0 and hands over to round 3 at 50. Round 3 climbs past 300 into round 4, which
		// falls below 50 into round 5 at 100, which climbs past 600 into round 6.
		if(gameRound == 1 && matchDigit > ROUND_ONE_MAXIMUM)
		{
			gameRound = 2;
			matchDigit -= 20;

			// roundChangeActions destroys every coin and calls ResetGameBoard, so coinTotals is
			// fresh before the value-1 check below.
			roundChangeActions();
		} 
		else if(gameRound == 2 && matchDigit < 10)
		{
			matchDigit = 50;
			gameRound = 3;

			roundChangeActions();
		}
		else if(gameRound == 3 && matchDigit > 300)
		{
			matchDigit -= 40;
			gameRound = 4;

			roundChangeActions();
		}
		else if(gameRound == 4 && matchDigit < 50)
		{
			matchDigit = 100;
			gameRound = 5;

			roundChangeActions();
		}
		else if(gameRound == 5 && matchDigit > 600)
		{
			matchDigit -= 80;
			gameRound = 6;

			roundChangeActions();
		}
		else if(gameRound == 6 && matchDigit < 100)
		{
			// Stuck in this round
			return;
		}
		
		int extra = UnityEngine.Random.Range(0, 10);
		// The part of extra below 5 is capped at the number of value-1 coins on the board: extra 7
		// with one such coin gives 7 % 5 = 2 > 1, so extra becomes 5 + 1 = 6.
		if(coinTotals[1] < extra % 5)
		{
			extra = ((extra / 5) * 5) + coinTotals[1];		
		}
		
		matchAmount = matchDigit + extra;
		
		UpdateLabels();
		
		if(gameRound == 1) {
			matchDigit += 10;
		} else if (gameRound == 2) {
			matchDigit -= 10;
		} else if(gameRound == 3) {
			matchDigit += 20;
		} else if (gameRound == 4) {
			matchDigit -= 20;
		} else if(gameRound == 5) {
			matchDigit += 40;
		} else if (gameRound == 6) {
			matchDigit -= 40;
		}
	}
	
	/// <summary>
	/// Cuts the chain back to c, keeping c; the removed coins are collected first so their values
	/// can be subtracted from totalMatched after RemoveRange. With [A, B, C, D] and c = B, C and D
	/// go and the line drops to two points.
	/// </summary>
	private void TruncateCoinList (GameObject c)
	{
		List<GameObject> removedItems = new List<GameObject>();
		
		for(int i=touchList.IndexOf(c)+1; i < touchList.Count; i++)
		{
			removedItems.Add(touchList[i]);
		}
		
		int lineIndex = touchList.IndexOf(c);
		TruncateSelectLineAtIndex(lineIndex);	
		
		// remove list item and update values
		touchList.RemoveRange(touchList.IndexOf(c)+1, touchList.Count - touchList.IndexOf(c) - 1);
		
		foreach(GameObject g in removedItems)
		{
			totalMatched -= g.GetComponent<Coin>().CoinValue;	
		}
		
		UpdateLabels();
	}

	/// <summary>
	/// Removes positions after lineIndex, leaving lineIndex + 1 points; the line is resized to
	/// match but only redrawn when at least two remain, since a single point has no segment.
	/// </summary>
	private void TruncateSelectLineAtIndex (int lineIndex)
	{
		// Pop the location off the stack, also going to update the linelist at the same time
		for(int i=selectListLocations.Count-1; i > lineIndex; i-- )
		{
			selectListLocations.RemoveAt(i);
		}
		
		selectLine.endCap = null;
		selectLine.Resize(selectListLocations.ToArray());
		if(selectListLocations.Count >= 2)
		{
			selectLine.endCap = "RoundEnd";
			selectLine.Draw();
		}
		
	}
	
	/// <summary>
	/// Compares the grid cells of c and the chain's last coin, column as index % 5 and row as index
	/// / 5; they are neighbours when both differ by at most 1. Index 12 (2,2) to 18 (3,3) is a
	/// neighbour; 12 to 14 (4,2) is not.
	/// </summary>
	private bool isMoreThanOneSpaceAway(Coin c)
	{
		int k = Array.IndexOf(sArray, touchList[touchList.Count-1].GetComponent<Coin>());		
		int j = Array.IndexOf(sArray, c);
		
		int kx = k % GRID_WIDTH;
		int ky = k / GRID_HEIGHT;
		int jx = j % GRID_WIDTH;
		int jy = j / GRID_HEIGHT;
		
		
		if(Mathf.Abs(kx - jx) <= 1 && Mathf.Abs(ky - jy) <= 1)
		{
			return false;	
		}
		return true;
	}
	
	/// <summary>
	/// Applies the current step's setup: a fixed target, its hint sprite and, for steps 2–4, a
	/// rebuilt board. Step 1 hides the later hints and the done button and pulses the target label;
	/// step 5 builds no board and pulses the time label instead.
	/// </summary>
	private void tutorialSteps()
	{
		GameObject thingToScale = matchAmtLabel.gameObject;
		if(step==1)
		{	
			tutText2.enabled = false;
			tutText3.enabled = false;
			tutText4.enabled = false;
			tutText5.enabled = false;
			doneButton.SetActive(false);
			
			matchAmount = 16;
			UpdateLabels();
			StartCoroutine(fingerDemo());
			iTween.PunchScale(thingToScale, iTween.Hash("x", 15f, "y", 15f, "time", 0.9f, "looptype", iTween.LoopType.loop));
		}
		
		if(step==2)
		{
			matchAmount = 46;
			UpdateLabels();
			// The looping punch started in step 1 runs until this stop.
			iTween.Stop(thingToScale);
			tutText2.enabled = true;
			foreach(Coin coin in sArray)
			{	
				Destroy(coin.gameObject);
			}
			ResetGameBoard();
		}
		
		if(step==3)
		{	
			// noDrag is set again so the step-3 hand can appear once fingerDemo's 3 s wait ends.
			noDrag = true;
			matchAmount = 21;
			UpdateLabels();
			tutText3.enabled = true;
			foreach(Coin coin in sArray)
			{	
				Destroy(coin.gameObject);
			}
			StartCoroutine(fingerDemo());
			ResetGameBoard();
		}
		
		if(step==4)
		{	
			matchAmount = 47;
			UpdateLabels();
			tutText4.enabled = true;
			foreach(Coin coin in sArray)
			{	
				Destroy(coin.gameObject);
			}
			ResetGameBoard();
		}
		
		if(step==5)
		{	
			GameObject thingToScale2 = timeLabel.gameObject;
			tutText5.enabled = true;
			doneButton.SetActive(true);
			iTween.PunchScale(thingToScale2, iTween.Hash("x", 15f, "y", 15f, "time", 0.9f, "looptype", iTween.LoopType.loop));
		}
	}
	
	/// <summary>
	/// Runs after each matching chain: after 1 s it fades the current step's hint to alpha 0 over 1
	/// s, then advances step and applies the next setup. After step 5, tutorialSteps matches no
	/// branch.
	/// </summary>
	private IEnumerator nextStep()
	{
		yield return new WaitForSeconds(1);
		if(step==1)
		{
			TweenAlpha.Begin(tutText1.gameObject, 1, 0);
		}
		if(step==2)
		{
			TweenAlpha.Begin(tutText2.gameObject, 1, 0);
		}
		if(step==3)
		{
			TweenAlpha.Begin(tutText3.gameObject, 1, 0);
		}
		if(step==4)
		{
			TweenAlpha.Begin(tutText4.gameObject, 1, 0);
		}
		step++;
		tutorialSteps();
	}
	
	/// <summary>
	/// After 3 s, shows a hand only if noDrag is still true. In step 1 it slides from x -125 to 160
	/// in 0.75 s and is destroyed 1.1 s later; the StartCoroutine inside the hash runs while the
	/// hash is built, so another fingerDemo starts at once and the slide repeats every 3 s until
	/// noDrag is false. In step 3 the hand pulses in place until OnFingerTap destroys it.
	/// </summary>
	private IEnumerator fingerDemo()
	{
		yield return new WaitForSeconds(3);
		float delay =0.75f;
		if(noDrag)
		{
			if(step==1)
			{
				tutfinger = NGUITools.AddChild(NGUIForegroundPanel, finger);
				tutfinger.transform.localPosition = new Vector3(-125f, -180f);
				iTween.MoveTo(tutfinger, iTween.Hash("position", new Vector3(160f, -180f), "time", delay, "islocal", true,
				"oncomplte", StartCoroutine(fingerDemo()), "easetype", "linear"));
				yield return new WaitForSeconds(delay+0.35f);
				Destroy(tutfinger);
			}
			if(step==3)
			{
				tutfinger = NGUITools.AddChild(NGUIForegroundPanel, finger);
				tutfinger.transform.localPosition = new Vector3(-270f, -475f);
				iTween.ScaleTo(tutfinger, iTween.Hash("scale", new Vector3(0.9f, 0.9f), "time", delay, "looptype", iTween.LoopType.loop));
			}
		}
	}
}
