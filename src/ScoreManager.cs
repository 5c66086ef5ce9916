/*
 * Holds the statistics for one game as properties, and each setter raises PropertyChanged.
 * InitializeScoreObject, run from Start, resets the fields. The Add methods update them during
 * play. SaveScoreObject merges them into PlayerPrefs through PlayerPrefsX: running totals are
 * added, best values are kept with Max, and the completion time is kept with Min. The Cumulative
 * methods add the saved value to the current one without writing anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.ComponentModel;

public sealed class ScoreManager : MonoSingleton<ScoreManager>, INotifyPropertyChanged
{
    private int _score;
    private int _euroScore;
    private int _lastAmountCollected;
    private int _totalAmountCollected;
    private int _longestChain;
    private int[] _coinsCollected;
    private int _bonusCoinsCollected;
    private int _extraSeconds;
    private int _gamesPlayed;
    private int _round;
    private int _largestMatchTotal;
    private int _numVarietyMatches;
    private int _numFiveTimesMatches;
    private int _numCoinsCollected;
    private int _completionTime;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The event is null when no one has subscribed, so it is raised only when there are listeners.
    /// </summary>
    private void NotifyPropertyChanged(String propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public bool sfxMute
    {
        // The mute flags live only in PlayerPrefs. Each read goes to PlayerPrefs with false as the
        // default, and each write is saved at once.
        get { return PlayerPrefsX.GetBool("SfxMute", false); }
        set { PlayerPrefsX.SetBool("SfxMute", value); PlayerPrefs.Save(); }
    }

    public bool musicMute
    {
        get { return PlayerPrefsX.GetBool("MusicMute", false); }
        set { PlayerPrefsX.SetBool("MusicMute", value); PlayerPrefs.Save(); }
    }

    public int Score
    {
        get { return _score; }
        // Inside a setter, GetCurrentMethod returns the accessor's own name, such as set_Score.
        // That is the property name that subscribers receive.
        set { _score = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int EuroScore
    {
        get { return _euroScore; }
        set { _euroScore = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }
    
    public int LastAmountCollected
    {
        get { return _lastAmountCollected; }
        set { _lastAmountCollected = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int TotalAmountCollected
    {
        get { return _totalAmountCollected; }
        private set { _totalAmountCollected = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int LongestChain
    {
        get { return _longestChain; }
        private set { _longestChain = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    /// <summary>
    /// The setter is the only path that raises an event for this array. The element increments in
    /// AddCoinTypesCollected do not raise one.
    /// </summary>
    public int[] CoinsCollected
    {
        get { return _coinsCollected; }
        private set { _coinsCollected = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int BonusCoinsCollected
    {
        get { return _bonusCoinsCollected; }
        private set { _bonusCoinsCollected = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int ExtraSeconds
    {
        get { return _extraSeconds; }
        private set { _extraSeconds = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int GamesPlayed
    {
        get { return _gamesPlayed; }
        private set { _gamesPlayed = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int Round
    {
        get { return _round; }
        set { _round = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int LargestMatchTotal
    {
        get { return _largestMatchTotal; }
        private set { _largestMatchTotal = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int NumVarietyMatches
    {
        get { return _numVarietyMatches; }
        private set { _numVarietyMatches = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int NumFiveTimesMatches
    {
        get { return _numFiveTimesMatches; }
        private set { _numFiveTimesMatches = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int NumCoinsCollected
    {
        get { return _numCoinsCollected; }
        // Assigning adds rather than replaces, and LongestChain becomes the larger of itself and
        // the assigned value. With a count of 10 and a chain of 4, assigning 6 gives a count of 16
        // and a chain of 6. The LongestChain event fires before this one.
        private set { _numCoinsCollected += value; LongestChain = Mathf.Max(LongestChain, value); NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int CompletionTime
    {
        get { return _completionTime; }
        set { _completionTime = value; NotifyPropertyChanged(MethodBase.GetCurrentMethod().Name); }
    }

    public int CumulativeAmountCollected()
    {
        // Adds the saved total to this game's total. After SaveScoreObject the saved value already
        // includes this game, so until the fields are reset this game is counted twice.
        return PlayerPrefsX.GetInt("TotalAmountCollected", 0) + TotalAmountCollected;
    }

    public int CumulativeNumCoinsCollected()
    {
        return PlayerPrefsX.GetInt("NumCoinsCollected", 0) + NumCoinsCollected;
    }

    public int CumulativeBonusCoinsCollected()
    {
        return PlayerPrefsX.GetInt("BonusCoinsCollected", 0) + BonusCoinsCollected;
    }

    public int CumulativeExtraSecondsCollected()
    {
        return PlayerPrefsX.GetInt("ExtraSecondsCollected", 0) + ExtraSeconds;
    }

    public int CumulativeGamesPlayed()
    {
        return PlayerPrefsX.GetInt("GamesPlayed", 0) + GamesPlayed;
    }

    public int CumulativeNumVarietyMatches()
    {
        return PlayerPrefsX.GetInt("NumVarietyMatches", 0) + NumVarietyMatches;
    }

    public int CumulativeNumFiveTimesMatches()
    {
        return PlayerPrefsX.GetInt("NumFiveTimesMatches", 0) + NumFiveTimesMatches;
    }

    public int HighScore()
    {
        // Returns only the saved best score; the current game's Score is not included.
        return PlayerPrefsX.GetInt("HighScore", 0);
    }

    public int EuroHighScore()
    {
        return PlayerPrefsX.GetInt("EuroHighScore", 0);
    }

    public void AddAmountToTotal(int amnt)
    {
        // The += reads through the getter and writes through the private setter, so the change
        // raises an event.
        TotalAmountCollected += amnt;
    }

    public void AddNumCoinsToTotal(int num)
    {
        // Passes the value to the accumulating NumCoinsCollected setter, so this adds num to the
        // count and may raise LongestChain.
        NumCoinsCollected = num;
    }

    public void AddBonusToTotal(int num)
    {
        BonusCoinsCollected += num;
    }

    public void AddExtraTimeToScoreObj(int sec)
    {
        ExtraSeconds += sec;
    }

    public void AddGamePlayed()
    {
        GamesPlayed++;
    }

    public void AddMatchToLargest(int amnt)
    {
        // Keeps the largest match seen this game; smaller amounts change nothing, but the setter
        // still raises its event.
        LargestMatchTotal = Mathf.Max(LargestMatchTotal, amnt);
    }

    public void AddVarietyMatch()
    {
        NumVarietyMatches++;
    }

    public void AddFiveTimesMatch()
    {
        NumFiveTimesMatches++;
    }

    /// <summary>
    /// Each coin's type is cast to int and used as an index into the seven-entry array. Every coin
    /// needs a Coin component and a type value from 0 to 6. The array is null until
    /// InitializeScoreObject has run.
    /// </summary>
    public void AddCoinTypesCollected(List<GameObject> collectedCoinList)
    {
        foreach (var coin in collectedCoinList)
        {
            CoinsCollected[(int)coin.GetComponent<Coin>().type]++;
        }
    }

    /// <summary>
    /// Writes fields directly, so no PropertyChanged events fire, and Round restarts at 1.
    /// </summary>
    public void InitializeScoreObject()
    {
        _score = 0;
        _euroScore = 0;
        _lastAmountCollected = 0;
        _totalAmountCollected = 0;
        _numCoinsCollected = 0;
        _longestChain = 0;
        _bonusCoinsCollected = 0;
        _extraSeconds = 0;
        _gamesPlayed = 0;
        _coinsCollected = new int[7];
        _round = 1;
        _largestMatchTotal = 0;
        _numVarietyMatches = 0;
        _numFiveTimesMatches = 0;
        _completionTime = 0;
    }

    /// <summary>
    /// Start resets every field, including creating the per-type coin array, before other code
    /// counts coins.
    /// </summary>
    void Start () {
	    InitializeScoreObject();
    }

    public void DataToLog()
    {
        // EuroScore and CompletionTime are not in this log line; the per-type coin counts are
        // logged one per line after it.
        Debug.Log(string.Format("Score: {0}, Last Amount Completed: {1}, Number of Coins Collected: {2}, Amount Collected: {3}, Longest Chain: {4}, Bonus Coins Collected: {5}, Extra Seconds Collected: {6}, Round Reached: {7}, Largest Match Total: {8}, Num Variety Matches: {9}, Num Five Times Matches: {10}",
            Score, LastAmountCollected, NumCoinsCollected, TotalAmountCollected, LongestChain, BonusCoinsCollected, ExtraSeconds, Round, LargestMatchTotal, NumVarietyMatches, NumFiveTimesMatches));
        foreach (var v in CoinsCollected)
        {
            Debug.Log(v);
        }
    }

    public void SaveScoreObject()
    {
        // The best-of keys keep the larger of the saved and current values. The total keys below
        // are increased by this game's amounts.
        PlayerPrefsX.SetInt("HighScore", Mathf.Max(PlayerPrefsX.GetInt("HighScore", 0), Score));
        PlayerPrefsX.SetInt("HighestAmountCollected", Mathf.Max(PlayerPrefsX.GetInt("HighestAmountCollected", 0), LastAmountCollected));
        PlayerPrefsX.SetInt("TotalAmountCollected", PlayerPrefsX.GetInt("TotalAmountCollected", 0) + TotalAmountCollected);
        PlayerPrefsX.SetInt("NumCoinsCollected", PlayerPrefsX.GetInt("NumCoinsCollected", 0) + NumCoinsCollected);
        PlayerPrefsX.SetInt("LongestChain", Mathf.Max(PlayerPrefsX.GetInt("LongestChain", 0), LongestChain));
        PlayerPrefsX.SetInt("BonusCoinsCollected", PlayerPrefsX.GetInt("BonusCoinsCollected", 0) + BonusCoinsCollected);
        PlayerPrefsX.SetInt("ExtraSecondsCollected", PlayerPrefsX.GetInt("ExtraSecondsCollected", 0) + ExtraSeconds);
        PlayerPrefsX.SetInt("GamesPlayed", PlayerPrefsX.GetInt("GamesPlayed", 0) + GamesPlayed);
        PlayerPrefsX.SetInt("HighestRound", Mathf.Max(PlayerPrefsX.GetInt("HighestRound", 0), Round));
        PlayerPrefsX.SetInt("LargestMatchAmount", Mathf.Max(PlayerPrefsX.GetInt("LargestMatchAmount", 0), LargestMatchTotal));
        PlayerPrefsX.SetInt("NumVarietyMatches", PlayerPrefsX.GetInt("NumVarietyMatches", 0) + NumVarietyMatches);
        PlayerPrefsX.SetInt("NumFiveTimesMatches", PlayerPrefsX.GetInt("NumFiveTimesMatches", 0) + NumFiveTimesMatches);
        // Keeps the minimum; with no saved value this game's time is stored.
        PlayerPrefsX.SetInt("CompletionTime", Mathf.Min(PlayerPrefsX.GetInt("CompletionTime", int.MaxValue), CompletionTime));

        // Reads the saved per-type counts and adds this game's seven counts index by index.
        var tempArray = PlayerPrefsX.GetIntArray("CoinsCollected", 0, 7);
        for (var i = 0; i < 7; i++)
        {
            tempArray[i] += CoinsCollected[i];
        }
        PlayerPrefsX.SetIntArray("CoinsCollected", tempArray);
        // Writes the changed preferences to storage in one call, after all keys are set.
        PlayerPrefs.Save();
    }

    public void SaveEuroScoreObject()
    {
        // Only the best euro score is kept, and it is saved on its own, apart from
        // SaveScoreObject.
        PlayerPrefsX.SetInt("EuroHighScore", Mathf.Max(PlayerPrefsX.GetInt("EuroHighScore", 0), EuroScore));
        PlayerPrefs.Save();
    }
}
