/*
 * These tests drive the game through the Play base: Do runs click, scene and pause commands, Wait
 * advances time, and Label and IsOpen read what the screen shows. They cover the in-game settings
 * menu (pausing, restart and quit with confirmation), app pause, the tutorial button, the main
 * menu's Play routing and windows, and the store and cursor links.
 */
using UnityEngine;
using Xunit;

public class MenuTests : Play
{
	/// <summary>
	/// Returns the TimeLabel text, or null when it is not shown; two readings taken around a Wait
	/// tell whether game time moved.
	/// </summary>
	static string Clock() { return Label("TimeLabel"); }

	/// <summary>
	/// FindObjectOfType returns null when the scene has no ButtonManager, so callers then fail on
	/// member access.
	/// </summary>
	static ButtonManager Buttons() { return (ButtonManager)UnityEngine.Object.FindObjectOfType(typeof(ButtonManager)); }

	static UIButton[] MenuButtons() {
		ButtonManager bm = Buttons();
		// These six buttons are checked together: every one must be disabled while a main-menu
		// window is open.
		return new[] { bm.playBtn, bm.euroBtn, bm.kidsBtn, bm.settBtn, bm.achiBtn, bm.faboBtn };
	}

	void StartGame() {
		Do("scene Game");
		Wait(0.2f);
	}

	// ---- in-game menus ----

	[Fact]
	public void SettingsMenuPausesRestartsAndQuits() {
		StartGame();
		Do("click MenuBtnClick");
		Assert.True(IsOpen("SettingsMenu"));
		// An unchanged clock after 1.2 seconds shows that the open settings menu stops time.
		string time = Clock();
		Wait(1.2f);
		Assert.Equal(time, Clock());
		Do("click ResumeBtnClick");
		Assert.False(IsOpen("SettingsMenu"));
		Wait(1.5f);
		// 1.5 seconds after Resume is more than a whole second, so the shown clock must have
		// changed.
		Assert.NotEqual(time, Clock());

		Do("click MenuBtnClick");
		Wait(0.6f);
		Do("click RestartBtnClick");
		// Restart swaps the settings menu for ConfirmWindow, and No swaps them back.
		Assert.True(IsOpen("ConfirmWindow"));
		Assert.False(IsOpen("SettingsMenu"));
		Do("click ConfirmationNo");
		Assert.True(IsOpen("SettingsMenu"));
		Assert.False(IsOpen("ConfirmWindow"));
		Do("click RestartBtnClick");
		// Do returns only this click's output, so the coin-drop sound proves the restart, and the
		// clock is back at 2:00.
		Assert.Contains("sound: gameStartCoinsDropSound", Do("click ConfirmationYes"));
		Assert.False(IsOpen("ConfirmWindow"));
		Assert.False(IsOpen("SettingsMenu"));
		Assert.Equal("2:00", Clock());

		Do("click MenuBtnClick");
		Wait(0.6f);
		Do("click QuitBtnClick");
		Assert.True(IsOpen("ConfirmWindow"));
		Do("click ConfirmationYes");
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void AppPauseStopsTheClockUnlessTheSettingsMenuIsOpen() {
		StartGame();
		Do("pause on");
		string time = Clock();
		Wait(1.2f);
		Assert.Equal(time, Clock());
		Do("pause off");
		Wait(1.5f);
		Assert.NotEqual(time, Clock());

		// With the menu open, the app coming back must not start the clock.
		Do("click MenuBtnClick");
		Wait(0.6f);
		time = Clock();
		// "pause off" arrives without a prior "pause on", and the clock must still stay stopped
		// behind the menu.
		Do("pause off");
		Wait(1.2f);
		Assert.Equal(time, Clock());
	}

	[Fact]
	public void TutorialButtonAsksFirstOnlyInAGame() {
		// From the main menu the button loads Tutorial at once; in a game it first shows
		// ConfirmWindow and stays in Game until Yes.
		Do("click TutorialBtnClick");
		Assert.Equal("Tutorial", Application.loadedLevelName);

		StartGame();
		Do("click MenuBtnClick");
		Wait(0.6f);
		Do("click TutorialBtnClick");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.True(IsOpen("ConfirmWindow"));
		Assert.False(IsOpen("SettingsMenu"));
		Do("click ConfirmationYes");
		Assert.Equal("Tutorial", Application.loadedLevelName);
	}

	// ---- main menu ----

	[Fact]
	public void PlayGoesToTheTutorialUntilItIsCompleted() {
		// Each test has its own fresh prefs file, so HasCompletedTutorial starts unset and Play
		// leads to Tutorial.
		Do("click MainPlayBtn");
		Assert.Equal("Tutorial", Application.loadedLevelName);
		Do("scene MainMenu");
		PlayerPrefsX.SetBool("HasCompletedTutorial", true);
		Do("click MainPlayBtn");
		Assert.Equal("Game", Application.loadedLevelName);
	}

	[Fact]
	public void MenuWindowsOpenAndCloseDisablingTheMenuButtons() {
		// Each row pairs a button with its window; a second click on the same button closes the
		// window again.
		string[,] windows = { { "EuroPlayBtn", "EuroWindow" }, { "KidsBtn", "KidsWindow" }, { "FBBtn", "FacebookWindow" },
			{ "MainMenuSettings", "SettingsMenu" }, { "MainMenuAchievements", "AchievementsWindow" } };
		for (int i = 0; i < windows.GetLength(0); i++) {
			Do("click " + windows[i, 0]);
			Assert.True(IsOpen(windows[i, 1]), windows[i, 1]);
			Assert.All(MenuButtons(), b => Assert.False(b.isEnabled));
			if (windows[i, 1] == "FacebookWindow") {
				// The expected text holds literal backslash-n pairs, not line breaks.
				Assert.Equal("Tell your friends\\nabout this game\\non facebook!", Label("FacebookText"));
				Assert.True(Buttons().fbShareBtn.activeInHierarchy);
			}
			Do("click " + windows[i, 0]);
			Assert.False(IsOpen(windows[i, 1]), windows[i, 1]);
			Assert.All(MenuButtons(), b => Assert.True(b.isEnabled));
		}

		// Credits take the settings menu's place; each NextButton hides the page on top.
		Do("click MainMenuSettings", "click CredBtn");
		Assert.True(IsOpen("CreditsWindow"));
		Assert.False(IsOpen("SettingsMenu"));
		Assert.True(IsOpen("CreditsPage1"));
		// The first page hides, showing page 2 beneath it.
		Do("click NextPage NextButton");
		Assert.False(IsOpen("CreditsPage1"));
		Assert.True(IsOpen("CreditsPage2"));
		// Closing credits brings the settings menu back; the buttons stay disabled until it is
		// closed too.
		Do("click CredBtn");
		Assert.False(IsOpen("CreditsWindow"));
		Assert.True(IsOpen("SettingsMenu"));
		Do("click MainMenuSettings");
		Assert.All(MenuButtons(), b => Assert.True(b.isEnabled));
	}

	[Fact]
	public void StoreLinksOpenWebPagesAndTheCursorChanges() {
		// Each link prints the window.open call in place of opening a page.
		Assert.Contains("web page would run: window.open('https://itunes.apple.com/", Do("click AppleLink"));
		Assert.Contains("web page would run: window.open('https://play.google.com/", Do("click GoogleLink"));
		Assert.Contains("web page would run: window.open('https://www.facebook.com/", Do("click FBLink"));
		Assert.Contains("cursor: HandCursor", Do("click ChangeCursor"));
		Assert.Contains("cursor: default", Do("click ChangeCursorBack"));
	}
}
