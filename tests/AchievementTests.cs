/*
 * Tests the achievement system through what the host shows. They raise ScoreManager's counters
 * directly, then read the AchievementText pop-up, the achievements window's rows and
 * AchievementManager's level arithmetic. Each test runs on its own prefs file through Play, so a
 * total saved with PlayerPrefsX.SetInt counts only in that test. Rows and their parts are found by
 * object name and label text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AchievementTests : Play
{
	static ScoreManager Stats { get { return MonoSingleton<ScoreManager>.Instance; } }

	/// <summary>
	/// The lines are kept as Host.Show gives them, untrimmed, so callers strip any trailing '\r'
	/// themselves.
	/// </summary>
	static string[] PopUps() {
		return Example.Host.Show().Split('\n').Where(l => l.StartsWith("label AchievementText: ")).ToArray();
	}

	/// <summary>The achievements window's row for the named achievement.</summary>
	static GameObject Row(string name) {
		// Finds the row's name label by its text and returns the label's parent, so the row's
		// other parts are that parent's children; First throws when no row carries the name.
		return Engine.Objects.First(go => go.name == "AchievementName" && go.GetComponent<UILabel>().text == name).transform.parent.gameObject;
	}

	static T Part<T>(GameObject row, string name) where T : Component {
		// Inactive children are included because the rows are read while the window is closed as
		// well as open.
		return row.GetComponentsInChildren<T>(true).First(c => c.gameObject.name == name);
	}

	[Fact]
	public void LevelsPopUpOneAtATimeAndTheWindowShowsProgress() {
		Do("scene Game");
		Wait(0.2f);
		// Two levels reached at once (what GameOver and a variety chain do): one box, then the other.
		Stats.AddGamePlayed();
		Stats.AddVarietyMatch();
		Assert.Equal("Games Played - 1 games", Label("AchievementText"));
		Wait(1.5f);
		// Only one pop-up line may be shown at this point, which proves the second level waits for
		// the first box.
		Assert.Equal(new[] { "label AchievementText: Games Played - 1 games" }, PopUps().Select(l => l.TrimEnd('\r')));
		Wait(0.7f);
		Assert.Equal("Variety Matches - 1 matches", Label("AchievementText"));

		// The rows were built when the scene started and are refreshed when the window opens.
		GameObject row = Row("Games Played");
		Assert.Equal("0 / 1", Part<UILabel>(row, "AchievementProgress").text);
		PlayerPrefsX.SetInt("GamesPlayed", 4);
		Do("click AchievementsBtnClick");
		Assert.True(IsOpen("AchievementsWindow"));
		Assert.True(row.activeInHierarchy);
		// Four saved games and this one.
		Assert.Equal("BronzeMedals2.720x1200", Part<UISprite>(row, "AchievementMedal").spriteName);
		// With 5 counted and the next level at 10, the progress reads 5 of 10, which gives the 0.5
		// fill checked next.
		Assert.Equal("5 / 10", Part<UILabel>(row, "AchievementProgress").text);
		Assert.Equal(0.5f, Part<UIFilledSprite>(row, "AchievementFill").fillAmount, 3);
		GameObject score = Row("Score");
		Assert.Equal("BlankMedals720x1200", Part<UISprite>(score, "AchievementMedal").spriteName);
		Assert.Equal("0 / 10", Part<UILabel>(score, "AchievementProgress").text);
		Do("click AchievementsBtnClick");
		Assert.False(IsOpen("AchievementsWindow"));

		// A jump over two levels announces the first with its own value.
		Stats.Score = 60;
		Wait(2.5f);
		Assert.Equal("Score - 10 points", Label("AchievementText"));
	}

	[Fact]
	public void LevelsFollowTheThresholds() {
		AchievementManager am = MonoSingleton<AchievementManager>.Instance;
		Achievement score = am.achievementList.First(a => a.displayName == "Score");

		// "$" amounts are cents shown as currency.
		Stats.AddAmountToTotal(100);
		Assert.Equal("Money Collected - $1.00", Label("AchievementText"));

		// Scores of 9, 10 and 120 give levels 0, 1 and 3, so the Score thresholds begin 10, 50,
		// 100, 200.
		Stats.Score = 9;
		Assert.Equal(0, am.GetAchievementLevel(score));
		Assert.Equal(10, am.GetNextAchievementLevelValue(score, false));
		Assert.Equal("9 / 10", am.FormatCurrentToNextAchievement(score));
		Stats.Score = 10;
		Assert.Equal(1, am.GetAchievementLevel(score));
		Assert.Equal(10, am.GetNextAchievementLevelValue(score, true));
		Assert.Equal(50, am.GetNextAchievementLevelValue(score, false));
		Assert.Equal("10 / 50", am.FormatCurrentToNextAchievement(score));
		Stats.Score = 120;
		Assert.Equal(3, am.GetAchievementLevel(score));
		Assert.Equal(100, am.GetNextAchievementLevelValue(score, true));
		Assert.Equal(200, am.GetNextAchievementLevelValue(score, false));
		// At the top level the current and next values are both the last threshold, 2500, so
		// progress reads past it.
		Stats.Score = 9000;
		Assert.Equal(9, am.GetAchievementLevel(score));
		Assert.Equal(2500, am.GetNextAchievementLevelValue(score, true));
		Assert.Equal(2500, am.GetNextAchievementLevelValue(score, false));
		Assert.Equal("9000 / 2500", am.FormatCurrentToNextAchievement(score));

		// Lifetime achievements count the saved total and this game's.
		Achievement coins = am.achievementList.First(a => a.displayName == "Coins Collected");
		// 45 saved coins are past the first level. Five more this game make 50 and the second
		// level, measured against 100.
		PlayerPrefsX.SetInt("NumCoinsCollected", 45);
		Assert.Equal(1, am.GetAchievementLevel(coins));
		Stats.AddNumCoinsToTotal(5);
		Assert.Equal(2, am.GetAchievementLevel(coins));
		Assert.Equal("50 / 100", am.FormatCurrentToNextAchievement(coins));
	}
}
