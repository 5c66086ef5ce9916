/*
 * These tests check how ScoreManager stores stats in PlayerPrefs. SaveGame repeats the end-of-game
 * save, and a second Host.Start on the same prefs file stands for a new run. SaveScoreObject keeps
 * bests and adds counts to the stored values. MonoSingleton Instance follows whatever scene is
 * loaded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Example;
using UnityEngine;
using Xunit;

public class StatsTests : Play
{
	/// <summary>
	/// The instance is looked up on every use, so after a scene load it gives that scene's
	/// ScoreManager.
	/// </summary>
	static ScoreManager Stats { get { return MonoSingleton<ScoreManager>.Instance; } }

	/// <summary>What GameOver does with the game's score.</summary>
	static void SaveGame(int score) {
		// Score must be set before SaveScoreObject, which writes the current values.
		Stats.Score = score;
		Stats.AddGamePlayed();
		Stats.SaveScoreObject();
	}

	/// <summary>
	/// A bare coin object with a tk2dSprite and a typed Coin, fed to AddCoinTypesCollected.
	/// </summary>
	static GameObject Coin(CoinType.type type) {
		var go = new GameObject(type.ToString());
		go.AddComponent<tk2dSprite>();
		go.AddComponent<Coin>().type = type;
		return go;
	}

	[Fact]
	public void StatsTutorialAndMuteLastAcrossRuns() {
		Do("click MainMenuSettings", "click ToggleMusicBtnClick MusicButton", "click TutorialDoneBtn");
		Wait(0.2f);
		Assert.Equal("Game", Application.loadedLevelName);
		SaveGame(40);
		// The program saves the prefs when it quits; the next run reads them from the file.
		PlayerPrefs.Save();
		PlayerPrefs.FilePath = prefsFile;
		// The prefs file is saved first and the path is set again, so the restarted Host reads
		// what was saved.
		Host.Start();
		Engine.RunFrame();

		Assert.Contains("music muted: yes, sfx muted: no", Do("show"));
		Do("click MainPlayBtn");
		Wait(0.2f);
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal(40, Stats.HighScore());
		Assert.Equal(1, PlayerPrefsX.GetInt("GamesPlayed", 0));
		SaveGame(25);
		// 25 is below the stored 40, so the best stays; GamesPlayed goes from 1 to 2.
		Assert.Equal(40, Stats.HighScore());
		Assert.Equal(2, PlayerPrefsX.GetInt("GamesPlayed", 0));
	}

	[Fact]
	public void SaveKeepsBestsAndAddsCounts() {
		// These act as earlier runs' totals and bests.
		PlayerPrefsX.SetInt("HighScore", 50);
		PlayerPrefsX.SetInt("LongestChain", 3);
		PlayerPrefsX.SetInt("HighestRound", 1);
		PlayerPrefsX.SetInt("GamesPlayed", 2);
		PlayerPrefsX.SetInt("NumCoinsCollected", 10);
		PlayerPrefsX.SetIntArray("CoinsCollected", new[] { 1, 0, 2, 0, 0, 0, 0 });
		var changed = new List<string>();
		Stats.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

		// The event reports the setter's name, set_Score.
		Stats.Score = 30;
		Assert.Contains("set_Score", changed);
		Stats.Round = 2;
		Stats.AddGamePlayed();
		// Each batch of coins adds to the count; the largest batch is the longest chain.
		Stats.AddNumCoinsToTotal(6);
		Stats.AddNumCoinsToTotal(4);
		Assert.Equal(10, Stats.NumCoinsCollected);
		Assert.Equal(6, Stats.LongestChain);
		// Stored 10 plus this game's 6 + 4 gives 20; stored 2 games plus 1 gives 3.
		Assert.Equal(20, Stats.CumulativeNumCoinsCollected());
		Assert.Equal(3, Stats.CumulativeGamesPlayed());
		Stats.AddCoinTypesCollected(new List<GameObject> { Coin(CoinType.type.Penny), Coin(CoinType.type.Dime), Coin(CoinType.type.Dollar) });
		Stats.CompletionTime = 95;

		Stats.SaveScoreObject();
		// 30 is below 50, so the high score stays, while chain 6 beats 3 and round 2 beats 1.
		Assert.Equal(50, Stats.HighScore());
		Assert.Equal(6, PlayerPrefsX.GetInt("LongestChain", 0));
		Assert.Equal(2, PlayerPrefsX.GetInt("HighestRound", 0));
		Assert.Equal(3, PlayerPrefsX.GetInt("GamesPlayed", 0));
		Assert.Equal(20, PlayerPrefsX.GetInt("NumCoinsCollected", 0));
		// Stored {1,0,2,…} plus one penny, dime and dollar: Penny counts at index 0, Dime at 2,
		// Dollar at 6.
		Assert.Equal(new[] { 2, 0, 3, 0, 0, 0, 1 }, PlayerPrefsX.GetIntArray("CoinsCollected", 0, 7));
		// A first time is kept as the best.
		Assert.Equal(95, PlayerPrefsX.GetInt("CompletionTime", 0));

		// The euro best changes only when beaten: 70 leaves 100, 150 replaces it.
		PlayerPrefsX.SetInt("EuroHighScore", 100);
		Stats.EuroScore = 70;
		Stats.SaveEuroScoreObject();
		Assert.Equal(100, Stats.EuroHighScore());
		Stats.EuroScore = 150;
		Stats.SaveEuroScoreObject();
		Assert.Equal(150, Stats.EuroHighScore());
	}

	[Fact]
	public void SingletonIsTheLiveSceneObject() {
		ScoreManager menu = Stats;
		Do("scene Game");
		Assert.NotSame(menu, Stats);
		Assert.True(Stats.gameObject.activeInHierarchy);
		Assert.True(MonoSingleton<Manager>.Instance.gameObject.activeInHierarchy);
		Do("scene MainMenu");
		// Manager exists only in the Game scene, so its Instance throws back in MainMenu.
		Assert.Throws<UnityException>(() => MonoSingleton<Manager>.Instance);
	}
}
