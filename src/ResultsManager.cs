/*
 * Copies the statistics from a ScoreManager into the results window's labels, then makes the
 * window visible.
 */
using UnityEngine;

public sealed class ResultsManager : MonoSingleton<ResultsManager>
{
    /// <summary>
    /// Each value is used as an index into resultsLabels, so the array must hold at least seven
    /// labels in this order.
    /// </summary>
    public enum ResultsWindowLabels
    {
        scoreLabel,
        roundLabel,
        coinsCollectedLabel,
        largestMatchLabel,
        varietyMatchesLabel,
        fiveTimesMatchesLabel,
        extraTimeLabel
    }

    public GameObject resultsWindow;
    public UILabel[] resultsLabels;

    public void ShowResultsWindowWithResults(ScoreManager sm)
    {
        resultsLabels[(int)ResultsWindowLabels.scoreLabel].text = sm.Score.ToString();
        resultsLabels[(int)ResultsWindowLabels.roundLabel].text = sm.Round.ToString();
        resultsLabels[(int)ResultsWindowLabels.coinsCollectedLabel].text = sm.NumCoinsCollected.ToString();
        // The stored total is divided by 100 and shown in the current culture's currency format.
        // For example, 1250 is shown as 12.50 with that culture's currency symbol.
        resultsLabels[(int)ResultsWindowLabels.largestMatchLabel].text = string.Format("{0:c}", sm.LargestMatchTotal / 100.0f);
        resultsLabels[(int)ResultsWindowLabels.varietyMatchesLabel].text = sm.NumVarietyMatches.ToString();
        resultsLabels[(int)ResultsWindowLabels.fiveTimesMatchesLabel].text = sm.NumFiveTimesMatches.ToString();
        // Shows minutes and zero-padded seconds: 125 seconds gives "2:05".
        resultsLabels[(int)ResultsWindowLabels.extraTimeLabel].text = string.Format("{0}:{1:D2}", sm.ExtraSeconds / 60, sm.ExtraSeconds % 60);
        resultsWindow.SetActive(true);
    }
}
