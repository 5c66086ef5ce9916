using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScoreManagerTests
{
	public ScoreManagerTests() {
		Engine.Reset();
		PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "coin-tests.prefs");
		PlayerPrefs.DeleteAll();
	}

	[Fact]
	public void SaveScoreObjectKeepsTheBestScoreAndAddsCounts() {
		PlayerPrefsX.SetInt("HighScore", 50);
		PlayerPrefsX.SetInt("GamesPlayed", 2);
		ScoreManager sm = new GameObject("Score").AddComponent<ScoreManager>();
		Engine.RunFrame();
		sm.Score = 30;
		sm.AddGamePlayed();
		sm.SaveScoreObject();
		Assert.Equal(50, sm.HighScore());
		Assert.Equal(3, PlayerPrefsX.GetInt("GamesPlayed", 0));
		sm.Score = 80;
		sm.SaveScoreObject();
		Assert.Equal(80, sm.HighScore());
	}
}
