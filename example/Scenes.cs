/*
 * Builds each scene's objects in code and wires the fields that the game scripts expect. Register
 * binds level numbers to builder methods, and Engine.Build runs the chosen builder with Awake held
 * back until it returns. Every builder starts with BuildCommon, which replaces the static prefab
 * holder and UI root that the helpers read, so it must run before anything else in the scene is
 * built. The board scenes then pass through BuildBoard, attach their own manager, and have the
 * shared fields set by name through Wire.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example;

/// <summary>
/// Builds the four scenes in code, as the Unity editor would have laid them out: every inspector
/// field the scripts read is set. Prefabs are active objects under an inactive "Prefabs" holder.
/// </summary>
public static class Scenes {

	/// <summary>
	/// Coins are put on this layer; Wire turns it into the mask 1 &lt;&lt; 8 = 256, and Host.Show
	/// picks board coins by the same layer number.
	/// </summary>
	const int CoinLayer = 8;

	// The scene being built: its prefab holder and its UI root.
	static GameObject prefabs;
	/// <summary>
	/// Both fields are replaced on every build by BuildCommon; Prefab and the builders read them,
	/// so they always refer to the scene now being built.
	/// </summary>
	static GameObject ui;

	public static void Register() {
		// These numbers must match the order of Host's scene names.
		Application.RegisterLevel(0, "MainMenu", BuildMainMenu);
		Application.RegisterLevel(1, "Game", BuildGame);
		Application.RegisterLevel(2, "Tutorial", BuildTutorial);
		Application.RegisterLevel(3, "EuroMode", BuildEuroMode);
	}

	// ---- helpers ----

	static GameObject Obj(string name, GameObject parent, float x = 0, float y = 0) {
		var go = new GameObject(name);
		// A parentless object ignores x and y and keeps its default position.
		if (parent != null) {
			go.transform.parent = parent.transform;
			go.transform.localPosition = new Vector3(x, y);
		}
		return go;
	}

	static T Add<T>(string name, GameObject parent, float x = 0, float y = 0) where T : Component {
		return Obj(name, parent, x, y).AddComponent<T>();
	}

	static UILabel Label(string name, GameObject parent, string text, float x = 0, float y = 0) {
		var label = Add<UILabel>(name, parent, x, y);
		label.text = text;
		return label;
	}

	static UISprite Sprite(string name, GameObject parent, string spriteName, float x = 0, float y = 0) {
		var sprite = Add<UISprite>(name, parent, x, y);
		sprite.spriteName = spriteName;
		return sprite;
	}

	static GameObject Window(string name, GameObject parent) {
		var go = Obj(name, parent);
		// Windows start closed; the scripts open them by activating them.
		go.SetActive(false);
		return go;
	}

	static void Buttons(GameObject parent, params string[] names) {
		// Plain buttons, all placed at the parent's origin.
		foreach (var n in names)
			Add<UIButton>(n, parent);
	}

	static GameObject Prefab(string name) {
		// Prefabs hang under the inactive holder, so their scripts do not wake until a clone is
		// made.
		return Obj(name, prefabs);
	}

	static GameObject EffectPrefab(string name) {
		var go = Prefab(name);
		// An effect prefab differs from a plain one only by the Renderer added here.
		go.AddComponent<Renderer>();
		return go;
	}

	/// <summary>src/Achievements.xml, found by walking up from the program's and the current folder.</summary>
	public static string AchievementsXmlPath() {
		// The program's folder and its ancestors are searched first, then the current folder and
		// its ancestors; the first match wins.
		foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() }) {
			for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
				var path = Path.Combine(dir.FullName, "src", "Achievements.xml");
				if (File.Exists(path))
					return path;
			}
		}
		// Reached only when neither walk finds the file, which makes building any scene fail.
		throw new FileNotFoundException("src/Achievements.xml not found above " + AppContext.BaseDirectory);
	}

	// ---- what every scene has ----

	static ButtonManager BuildCommon() {
		var cam = new GameObject("Main Camera");
		// The camera is tagged MainCamera so that it can be found through that tag.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		// A fresh holder for each scene; the previous scene's objects have already been destroyed
		// by Engine.Reset.
		prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		ui = new GameObject("UIRoot");
		// Widgets are placed under this root by local offsets.
		ui.transform.position = new Vector3(360, 600);

		new GameObject("ScoreManager").AddComponent<ScoreManager>();

		var audioObj = new GameObject("AudioManager");
		audioObj.AddComponent<AudioSource>();
		var audio = audioObj.AddComponent<AudioManager>();
		// Each public AudioClip field gets a clip named after that field, so a played sound prints
		// the field's name.
		foreach (var f in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
			f.SetValue(audio, new AudioClip(f.Name));

		var am = new GameObject("AchievementManager").AddComponent<AchievementManager>();
		var popup = Prefab("AchievementPopup");
		Label("AchievementTitle", popup, "Achievement unlocked!", 0, 20);
		Label("AchievementText", popup, "", 0, -20);
		am.achievementPopup = popup;
		am.achievementPanel = Add<UIPanel>("AchievementPanel", ui).gameObject;
		// The XML is read while the scene is built, so a missing file stops the build here.
		am.xmlAchievementList = new TextAsset(File.ReadAllText(AchievementsXmlPath()));

		var bm = new GameObject("ButtonManager").AddComponent<ButtonManager>();

		// Settings menu with the two sound toggles; an active "off" label means muted.
		bm.settingsMenu = Window("SettingsMenu", ui);
		// Each toggle's "off" label is a child of its button and is referenced from the
		// ButtonManager.
		var sfx = Add<UIButton>("SfxButton", bm.settingsMenu, -100, 0).gameObject;
		bm.sfxToggleImg = Label("SfxOff", sfx, "SFX OFF");
		var music = Add<UIButton>("MusicButton", bm.settingsMenu, 100, 0).gameObject;
		bm.musicToggleImg = Label("MusicOff", music, "MUSIC OFF");

		bm.confirmWindow = Window("ConfirmWindow", ui);
		Label("ConfirmText", bm.confirmWindow, "Are you sure?", 0, 50);
		Buttons(bm.confirmWindow, "YesButton", "NoButton");

		// Achievements window; the rows are built by AchievementWindow, which must stay active.
		bm.achievementsWindow = Window("AchievementsWindow", ui);
		Label("AchievementsTitle", bm.achievementsWindow, "Achievements", 0, 450);
		Buttons(bm.achievementsWindow, "AchievementsCloseButton");
		bm.achievementsPanel = Add<UIPanel>("AchievementsPanel", bm.achievementsWindow).gameObject;
		// The panel starts hidden inside the closed window.
		bm.achievementsPanel.SetActive(false);
		var aw = Add<AchievementWindow>("AchievementList", ui);
		aw.NGUIDragablePanel = Obj("AchievementsDragPanel", bm.achievementsPanel);
		var row = Prefab("AchievementRow");
		// The progress bar is a filled sprite, which Host.Show leaves out of its sprite list.
		Add<UIFilledSprite>("AchievementFill", row).spriteName = "ProgressBar";
		Sprite("AchievementMedal", row, "BlankMedals720x1200", -250, 0);
		Label("AchievementProgress", row, "0 / 0", 100, -30);
		Label("AchievementName", row, "", 100, 30);
		aw.NGUIAchievementPrefab = row;
		return bm;
	}

	// ---- 0: MainMenu ----

	static void BuildMainMenu() {
		var bm = BuildCommon();
		Label("TitleLabel", ui, "Coin Match", 0, 450);
		bm.playBtn = Add<UIButton>("PlayButton", ui, 0, 200);
		bm.euroBtn = Add<UIButton>("EuroButton", ui, 0, 80);
		bm.kidsBtn = Add<UIButton>("KidsButton", ui, 0, -40);
		bm.settBtn = Add<UIButton>("SettingsButton", ui, -200, -400);
		bm.achiBtn = Add<UIButton>("AchievementsButton", ui, 0, -400);
		bm.faboBtn = Add<UIButton>("FacebookButton", ui, 200, -400);
		// Main-menu buttons in the settings menu; the board scenes add a different set to the same
		// menu.
		Buttons(bm.settingsMenu, "CreditsButton", "TutorialButton", "SettingsCloseButton");

		bm.euroWindow = Window("EuroWindow", ui);
		Label("EuroText", bm.euroWindow, "Play with euro coins!");
		Buttons(bm.euroWindow, "EuroStartButton", "EuroCloseButton");
		bm.kidsWindow = Window("KidsWindow", ui);
		Label("KidsText", bm.kidsWindow, "Kids mode is coming soon!");
		Buttons(bm.kidsWindow, "KidsCloseButton");
		bm.fbWindow = Window("FacebookWindow", ui);
		bm.fbText = Label("FacebookText", bm.fbWindow, "");
		bm.fbShareBtn = Add<UIButton>("FacebookShareButton", bm.fbWindow).gameObject;
		// The share button starts hidden inside the Facebook window.
		bm.fbShareBtn.SetActive(false);
		Buttons(bm.fbWindow, "FacebookCloseButton");

		// Credit pages lie on top of each other; each NextButton hides its own page.
		bm.credWindow = Window("CreditsWindow", ui);
		// Three pages named CreditsPage1 to CreditsPage3; Host.Show lists active children with
		// that prefix as open windows.
		string[] credits = { "Design and code", "Art", "Music and sound" };
		for (int i = 0; i < credits.Length; i++) {
			var page = Obj("CreditsPage" + (i + 1), bm.credWindow);
			Label("CreditsText" + (i + 1), page, credits[i]);
			// All three buttons are named NextButton; Host's Find returns the first active one in
			// creation order, so "click OnClick NextButton" reaches the lowest-numbered page still
			// shown.
			Add<UIButton>("NextButton", page, 0, -300);
		}
		Buttons(bm.credWindow, "CreditsCloseButton");
		// Named so that setting the cursor prints "HandCursor".
		bm.cursorTexture = new Texture2D { name = "HandCursor" };
	}

	// ---- 1, 2, 3: the board scenes ----

	/// <summary>What the three game managers share, built once and handed to each.</summary>
	sealed class Board {
		/// <summary>
		/// References built by BuildBoard and then read by Wire and the scene builders.
		/// </summary>
		public GameObject manager, panel, coinBox, foreground, gameOver, results, sparkle, timeEfx;
		public Coin[] coins;
		public Coin bonus;
		public UILabel time, score, match, total;
	}

	/// <summary>
	/// type is cast to the euro or US coin enum depending on euro, and sprite gives the tk2d sprite
	/// id.
	/// </summary>
	static Coin CoinPrefab(string name, int type, bool euro, CoinSprite sprite, int layer) {
		var go = Prefab(name);
		go.layer = layer;
		go.AddComponent<tk2dSprite>().spriteId = (int)sprite;
		var coin = go.AddComponent<Coin>();
		if (euro)
			coin.Etype = (EuroCoinType.type)type;
		else
			coin.type = (CoinType.type)type;
		// The 130 by 130 collider and bounds are smaller than the 142 by 143 cell spacing, so
		// neighbouring coins do not overlap.
		go.AddComponent<BoxCollider>().size = new Vector3(130, 130, 1);
		go.AddComponent<Renderer>().bounds = new Bounds(Vector3.zero, new Vector3(130, 130, 1));
		return coin;
	}

	static Board BuildBoard(ButtonManager bm, bool euro) {
		var b = new Board();
		b.manager = new GameObject("GameManager");
		b.panel = Add<UIPanel>("CoinPanel", ui).gameObject;
		b.coinBox = Prefab("CoinBox");
		b.foreground = Add<UIPanel>("ForegroundPanel", ui).gameObject;

		// The starting text of the two money labels, in the format of the mode being played.
		string zero = euro ? "0,00 €" : "$0.00";
		b.time = Label("TimeLabel", ui, "2:00", 250, 540);
		b.score = Label("ScoreLabel", ui, "0", -250, 540);
		b.match = Label("MatchAmountLabel", ui, zero, 0, 480);
		b.total = Label("CurrentTotalLabel", ui, zero, 0, 420);
		Buttons(ui, "MenuButton", "AchievementsButton");
		// Board-scene settings buttons, added after BuildCommon's sound toggles.
		Buttons(bm.settingsMenu, "ResumeButton", "RestartButton", "TutorialButton", "QuitButton");

		b.gameOver = Add<UIButton>("GameOverButton", ui).gameObject;
		b.gameOver.SetActive(false);

		// ResultsManager must be found while its window is closed, so it sits on the active parent.
		var rm = Add<ResultsManager>("ResultsScreen", ui);
		b.results = rm.gameObject;
		// ResultsManager and ButtonManager share this one window object.
		rm.resultsWindow = bm.resultsWindow = Window("ResultsWindow", b.results);
		string[] names = { "ResultScore", "ResultRound", "ResultCoins", "ResultLargestMatch",
			"ResultVarietyMatches", "ResultFiveTimesMatches", "ResultExtraTime" };
		// Seven result labels stacked 60 apart: y = 200 - 60 * i runs from 200 down to -160.
		rm.resultsLabels = names.Select((n, i) => Label(n, rm.resultsWindow, "0", 100, 200 - 60 * i)).ToArray();
		Buttons(rm.resultsWindow, "BackToMenuButton", "PlayAgainButton");

		b.sparkle = EffectPrefab("Sparkle");
		b.timeEfx = EffectPrefab("TimeEffect");
		if (euro) {
			b.coins = new[] {
				CoinPrefab("Cent", (int)EuroCoinType.type.Ecent, true, CoinSprite.COIN_EURO_CENT, CoinLayer),
				CoinPrefab("TwoCent", (int)EuroCoinType.type.Etwo, true, CoinSprite.COIN_EURO_TWO_CENT, CoinLayer),
				CoinPrefab("FiveCent", (int)EuroCoinType.type.Enickel, true, CoinSprite.COIN_EURO_NICKEL, CoinLayer),
				CoinPrefab("TenCent", (int)EuroCoinType.type.Edime, true, CoinSprite.COIN_EURO_DIME, CoinLayer),
				CoinPrefab("TwentyCent", (int)EuroCoinType.type.Etwenty, true, CoinSprite.COIN_EURO_TWENTY, CoinLayer),
				CoinPrefab("FiftyCent", (int)EuroCoinType.type.Efifty, true, CoinSprite.COIN_EURO_FIFTY, CoinLayer),
				CoinPrefab("Euro", (int)EuroCoinType.type.Euro, true, CoinSprite.COIN_EURO, CoinLayer) };
			// The bonus coin is on layer 0, so it lies outside the coin mask Wire sets and
			// Host.Show does not draw it.
			b.bonus = CoinPrefab("BonusCoin", (int)EuroCoinType.type.Bonus, true, CoinSprite.COIN_BONUS, 0);
		} else {
			// Order matters: the managers index these as penny, nickel, dime, quarter, half, dollar.
			b.coins = new[] {
				CoinPrefab("Penny", (int)CoinType.type.Penny, false, CoinSprite.COIN_PENNY, CoinLayer),
				CoinPrefab("Nickel", (int)CoinType.type.Nickel, false, CoinSprite.COIN_NICKEL, CoinLayer),
				CoinPrefab("Dime", (int)CoinType.type.Dime, false, CoinSprite.COIN_DIME, CoinLayer),
				CoinPrefab("Quarter", (int)CoinType.type.Quarter, false, CoinSprite.COIN_QUARTER, CoinLayer),
				CoinPrefab("HalfDollar", (int)CoinType.type.HalfDollar, false, CoinSprite.COIN_HALF_DOLLAR, CoinLayer),
				CoinPrefab("Dollar", (int)CoinType.type.Dollar, false, CoinSprite.COIN_DOLLAR, CoinLayer) };
			// The same layer rule applies to the US bonus coin.
			b.bonus = CoinPrefab("BonusCoin", (int)CoinType.type.Bonus, false, CoinSprite.COIN_BONUS, 0);
		}

		// "+N" time pop-ups: a label and a clock sprite, drawn by a second (UI) camera.
		var plus = b.manager.AddComponent<PlusTimeText>();
		plus.NGUIForegroundPanel = b.foreground.GetComponent<UIPanel>();
		var plusObj = Prefab("PlusTimeText");
		Label("PlusTimeLabel", plusObj, "0");
		Sprite("PlusTimeClock", plusObj, "Clock", -40, 0);
		plus.NGUIPlusTextObj = plusObj;
		// The second camera sits under the UI root.
		plus.NGUIForegroundCamera = Add<Camera>("UICamera", ui);
		return b;
	}

	/// <summary>
	/// Only Game and EuroMode call this; the tutorial has no TextFactory.
	/// </summary>
	static void AddTextFactory(Board b) {
		var text = b.manager.AddComponent<TextFactory>();
		text.NGUIForegroundPanel = b.foreground.GetComponent<UIPanel>();
		// The chain label prefab holds a bare UILabel with empty text.
		text.NGUIChainLabel = Prefab("ChainLabel");
		text.NGUIChainLabel.AddComponent<UILabel>();
	}

	/// <summary>Sets the inspector fields that the three board managers share, by name, as a scene file does.</summary>
	static void Wire(MonoBehaviour m, Board b) {
		// Every name must be a public instance field on the manager's type; otherwise GetField
		// gives null and the SetValue call throws, which aborts the scene build.
		var fields = new (string, object)[] {
			("coinPrefabs", b.coins), ("coinLayer", (LayerMask)(1 << CoinLayer)), ("NGUIPanel", b.panel),
			("NGUICoinBox", b.coinBox), ("NGUIGameOverBtn", b.gameOver), ("NGUIResultsScreen", b.results),
			("NGUIForegroundPanel", b.foreground), ("timeLabel", b.time), ("scoreLabel", b.score),
			("matchAmtLabel", b.match), ("currentTotalLabel", b.total), ("lineMaterial", new Material()),
			("lineCap", new Texture2D()), ("testSparkle", b.sparkle), ("testTimeEfx", b.timeEfx), ("bonusCoinPrefab", b.bonus) };
		// Fields are found on the runtime type, so one list serves Manager, EuroManager and
		// TutorialManager.
		foreach (var (name, value) in fields)
			m.GetType().GetField(name).SetValue(m, value);
	}

	static void BuildGame() {
		var bm = BuildCommon();
		var b = BuildBoard(bm, false);
		var m = b.manager.AddComponent<Manager>();
		AddTextFactory(b);
		// Only the Game scene gives the game-over button its script.
		b.gameOver.AddComponent<GameOverBtn>();
		Wire(m, b);
		// In the shown builders, only Manager is given the settings menu and achievements window.
		m.NGUISettingsMenu = bm.settingsMenu;
		m.NGUIAchievementsWindow = bm.achievementsWindow;
		m.roundLabel = Label("RoundLabel", ui, "Round", -60, 360);
		m.gameRoundLabel = Label("GameRoundLabel", ui, "1", 60, 360);
	}

	static void BuildEuroMode() {
		var bm = BuildCommon();
		var b = BuildBoard(bm, true);
		var m = b.manager.AddComponent<EuroManager>();
		AddTextFactory(b);
		Wire(m, b);
		m.roundLabel = Label("RoundLabel", ui, "Round", -60, 360);
		m.gameRoundLabel = Label("GameRoundLabel", ui, "1", 60, 360);
	}

	static void BuildTutorial() {
		var bm = BuildCommon();
		var b = BuildBoard(bm, false);
		var m = b.manager.AddComponent<TutorialManager>();
		// The tutorial gets the shared fields but none of the round labels.
		Wire(m, b);
		m.movesLabel = Label("MovesLabel", ui, "0", -250, 480);
		// The finger pointer is a prefab holding a sprite, for the tutorial script to place.
		m.finger = Prefab("Finger");
		m.finger.AddComponent<UISprite>().spriteName = "Finger";
		m.tutText1 = Sprite("TutorialText1", ui, "TutorialText1", 0, -450);
		m.tutText2 = Sprite("TutorialText2", ui, "TutorialText2", 0, -450);
		m.tutText3 = Sprite("TutorialText3", ui, "TutorialText3", 0, -450);
		m.tutText4 = Sprite("TutorialText4", ui, "TutorialText4", 0, -450);
		m.tutText5 = Sprite("TutorialText5", ui, "TutorialText5", 0, -450);
		m.doneButton = Add<UIButton>("DoneButton", ui, 0, -540).gameObject;
	}
}
