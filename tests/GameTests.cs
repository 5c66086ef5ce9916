using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class GameTests : Play
{
	static readonly int[] usCoins = { 1, 5, 10, 25, 50, 100 };

	void StartGame(string scene) {
		Do("scene " + scene);
		// Let the new board's shake end.
		Wait(1.1f);
	}

	static IEnumerable<int> Values(List<int> chain, int[] board) { return chain.Select(i => board[i]); }

	static bool FiveOfAKind(IEnumerable<int> values) { return values.GroupBy(v => v).Any(g => g.Count() >= 5); }

	static bool Variety(IEnumerable<int> values) { return new[] { 1, 5, 10, 25 }.All(values.Contains); }

	/// <summary>
	/// Taps the largest coin below the target, shiny ones aside, for a new coin in its place: a target
	/// can need more pennies than the board holds, as a completing tap sets the next target before
	/// its coin leaves.
	/// </summary>
	static void Churn() {
		int[] board = Board();
		int target = Target();
		List<int> shiny = ShinyCells();
		Tap(new[] { Enumerable.Range(0, 25).Where(i => board[i] > 0 && board[i] < target && !shiny.Contains(i)).OrderByDescending(i => board[i]).First() });
	}

	/// <summary>Pays the whole target with taps, so a new one comes up; shiny coins only when it must.</summary>
	static void CompleteTarget() {
		for (int tries = 0; tries < 10; tries++) {
			List<int> taps = Pay(Board(), Target(), ShinyCells()) ?? Pay(Board(), Target(), new int[0]);
			if (taps != null) {
				Tap(taps);
				return;
			}
			Churn();
		}
		Assert.Fail("the target could not be paid");
	}

	[Fact]
	public void StandardGameScoresAChainThenEndsWithResultsAndSavedStats() {
		// The one test that waits for the two-minute clock; the results window's buttons are tried here too.
		StartGame("Game");
		Assert.Equal("1", Label("GameRoundLabel"));
		Assert.All(Board(), v => Assert.Contains(v, usCoins));
		Assert.InRange(Target(), 10, 19);
		Assert.Equal("$0.00", Label("CurrentTotalLabel"));

		int[] board = Board();
		List<int> taps;
		List<int> pair = FindChain(board, Target(), 2, p => true, out taps);
		Tap(taps);
		Assert.Equal(Values(pair, board).Sum(), Target());
		Drag(pair);
		Assert.Equal(4, Score());
		Assert.InRange(Target(), 20, 29);

		// The app coming back within half a second of leaving leaves one clock running.
		Do("pause on", "pause off");
		// The two-minute clock, less a second a tap.
		for (int s = 0; s < 130 && !IsOpen("ResultsWindow"); s++) Wait(1);
		Assert.True(IsOpen("ResultsWindow"));
		Assert.Equal("4", Label("ResultScore"));
		Assert.Equal("1", Label("ResultRound"));
		Assert.Equal((taps.Count + 2).ToString(), Label("ResultCoins"));
		Assert.Equal(string.Format(CultureInfo.GetCultureInfo("en-US"), "{0:c}", Values(pair, board).Sum() / 100f), Label("ResultLargestMatch"));
		Assert.Equal("0:00", Label("ResultExtraTime"));
		Assert.Equal(4, PlayerPrefsX.GetInt("HighScore", 0));
		Assert.Equal(1, PlayerPrefsX.GetInt("GamesPlayed", 0));
		Assert.Equal(taps.Count + 2, PlayerPrefsX.GetInt("NumCoinsCollected", 0));
		// A finished game takes no more moves.
		Do("tap 0 0");
		Assert.Equal("$0.00", Label("CurrentTotalLabel"));
		// Nor does the app coming back start the clock again.
		Do("pause on", "pause off");
		Wait(1.5f);
		Assert.Equal(1, PlayerPrefsX.GetInt("GamesPlayed", 0));

		Assert.Contains("sound: gameStartCoinsDropSound", Do("click OnRestartGameClick"));
		Assert.False(IsOpen("ResultsWindow"));
		Assert.Equal("2:00", Label("TimeLabel"));
		Assert.Contains("sound: gameStartCoinsDropSound", Do("click OnClick GameOverButton"));
		Do("click OnBackToMenuClick");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void EuroGameScoresChainsOfEuroCoinsInEuroFormat() {
		StartGame("EuroMode");
		// The app coming back without having left does not touch the clock.
		Do("pause off");
		Wait(1.5f);
		Assert.False(IsOpen("ResultsWindow"));
		int[] board = Board();
		// The five smallest coins are guaranteed first, in value order.
		Assert.Equal(new[] { 1, 2, 5, 10, 20 }, board.Take(5));
		Assert.All(board, v => Assert.Contains(v, new[] { 1, 2, 5, 10, 20, 50, 100 }));
		Assert.Matches(@"^0,1\d €$", Label("MatchAmountLabel"));

		Assert.NotNull(PlayChain(3, p => p.Count == 3));
		Assert.Equal(9, Score());
		Assert.InRange(Target(), 20, 29);
		Assert.Equal("0,00 €", Label("CurrentTotalLabel"));
	}

	[Fact]
	public void ChainsJoinOnlyNeighboursCutBackAndNeedTheExactSum() {
		StartGame("Game");
		int[] board = Board();
		int target = Target();
		GameObject manager = MonoSingleton<Manager>.Instance.gameObject;
		Func<string, int, int> finger = (message, cell) => {
			var at = new Vector3(cell % 5 * 142 + 76, cell / 5 * 143 + 220);
			if (message == "OnFingerDown") manager.SendMessage(message, new FingerGestures.Events.FingerDown { Position = at });
			else if (message == "OnFingerMove") manager.SendMessage(message, new FingerGestures.Events.FingerMove { Position = at });
			else manager.SendMessage(message, new FingerGestures.Events.FingerUp { Position = at });
			return Cents(Label("CurrentTotalLabel"));
		};

		Assert.Equal(board[0], finger("OnFingerDown", 0));
		Assert.Equal(board[0], finger("OnFingerMove", 2));
		Assert.Equal(board[0] + board[1], finger("OnFingerMove", 1));
		Assert.Equal(board[0] + board[1] + board[6], finger("OnFingerMove", 6));
		// Back onto the first coin: everything after it is dropped.
		Assert.Equal(board[0], finger("OnFingerMove", 0));
		// One coin released is no match.
		Assert.Equal(0, finger("OnFingerUp", 0));
		Assert.Equal(target, Target());

		int second = new[] { 1, 5, 6 }.First(i => board[0] + board[i] != target);
		string heard = Do("drag 0 0 " + Cell(second));
		Assert.Contains("sound: noMatchSound", heard);
		Assert.Equal(target, Target());
		Assert.Equal("$0.00", Label("CurrentTotalLabel"));
		Assert.Equal(0, Score());
	}

	[Fact]
	public void TapsSpendTheTargetAndACoinAboveWhatIsLeftClearsTheSelection() {
		StartGame("Game");
		int[] board = Board();
		int target = Target();
		int dime = Array.IndexOf(board, 10);
		// Keep a penny or nickel to finish with, and pay the rest first.
		int last = Enumerable.Range(0, 25).First(i => board[i] < 10 && Pay(board, target - board[i], new[] { i, dime }) != null);
		List<int> pay = Pay(board, target - board[last], new[] { last, dime });
		Tap(pay);
		Assert.Equal(board[last], Target());

		Assert.Contains("sound: noMatchSound", Do("tap " + Cell(dime)));
		Assert.Equal(board[last], Target());

		Tap(new[] { last });
		Assert.InRange(Target(), 20, 29);
		ScoreManager sm = MonoSingleton<ScoreManager>.Instance;
		Assert.Equal(pay.Count + 1, sm.NumCoinsCollected);
		Assert.Equal(target, sm.TotalAmountCollected);
		Assert.Equal(board[last], sm.LastAmountCollected);
	}

	[Fact]
	public void TargetsClimbThroughRoundOneAndEveryHundredPointsBuysThreeSeconds() {
		StartGame("Game");
		int score = 0;
		for (int k = 1; k <= 12; k++) {
			Assert.InRange(Target(), 10 * k, 10 * k + 9);
			List<int> chain = null;
			for (int tries = 0; chain == null && tries < 5; tries++) {
				int[] board = Board();
				for (int length = 4; chain == null && length >= 2; length--) {
					int wanted = length;
					chain = PlayChain(length, p => p.Count == wanted && !Variety(Values(p, board)));
				}
				if (chain == null) Churn();
			}
			Assert.NotNull(chain);
			score += chain.Count * chain.Count;
		}
		Assert.Equal("2", Label("GameRoundLabel"));
		Assert.Equal(2, MonoSingleton<ScoreManager>.Instance.Round);
		// Round two counts down from the top of round one.
		Assert.InRange(Target(), 110, 119);
		Wait(1.6f);
		Assert.Equal(score, Score());
		Assert.Equal(3 * (score / 100), MonoSingleton<ScoreManager>.Instance.ExtraSeconds);
	}

	[Fact]
	public void VarietyAndFiveOfAKindChainsShineACoinAndAddTime() {
		StartGame("Game");
		ScoreManager sm = MonoSingleton<ScoreManager>.Instance;
		int[] board = null;
		List<int> chain = null;
		for (int tries = 0; chain == null && tries < 20; tries++) {
			board = Board();
			chain = PlayChain(6, p => Variety(Values(p, board)) && !FiveOfAKind(Values(p, board)));
			if (chain == null) CompleteTarget();
		}
		Assert.NotNull(chain);
		int[] values = Values(chain, board).ToArray();
		Assert.Equal(1, sm.NumVarietyMatches);
		Assert.Equal(values.Contains(50) ? (values.Contains(100) ? 15 : 10) : 5, sm.ExtraSeconds);
		Assert.Contains("label ChainLabel(Clone): VARIETY MATCH!", Host.Show());
		Assert.Single(ShinyCells());

		int extra = sm.ExtraSeconds;
		chain = null;
		List<int> shiny = null;
		for (int tries = 0; chain == null && tries < 20; tries++) {
			board = Board();
			shiny = ShinyCells();
			chain = PlayChain(7, p => FiveOfAKind(Values(p, board)) && !p.Any(shiny.Contains) && !Variety(Values(p, board)),
				p => Values(p, board).GroupBy(v => v).Max(g => g.Count()) + 7 - p.Count >= 5);
			if (chain == null) CompleteTarget();
		}
		Assert.NotNull(chain);
		int kind = Values(chain, board).GroupBy(v => v).First(g => g.Count() >= 5).Key;
		string[] names = { "PENNIES", "NICKELS", "DIMES", "QUARTERS", "HALF DOLLARS", "DOLLARS" };
		Assert.Equal(1, sm.NumFiveTimesMatches);
		Assert.Equal(extra + 10, sm.ExtraSeconds);
		Assert.Contains("label ChainLabel(Clone): 5x " + names[Array.IndexOf(usCoins, kind)], Host.Show());
		Assert.Equal(shiny.Count + 1, ShinyCells().Count);
	}
}
