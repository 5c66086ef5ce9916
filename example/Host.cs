/*
 * Turns text commands into the input the game would get from the device and NGUI, and prints what
 * the running scene shows. Start fixes the culture, registers the scene builders and builds scene
 * 0 at once. Execute splits a line, sends the matching messages to scene objects and then runs one
 * frame so that they take effect, printing the help text for anything it cannot parse. Show reads
 * the live objects into a text board, the visible labels and sprites, the open windows and the
 * mute state. Cell is the one mapping from grid cells to positions, used both for sending touches
 * and for reading the board, so the two agree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Example;

/// <summary>
/// Unity's part: starts the game, turns command lines into what the device and NGUI would send,
/// and prints what is on screen.
/// </summary>
public static class Host {

	/// <summary>
	/// Index order must match the level numbers Scenes.Register gives, because SceneIndex returns a
	/// position in this array as the level to load.
	/// </summary>
	static readonly string[] sceneNames = { "MainMenu", "Game", "Tutorial", "EuroMode" };

	const string Help = "commands: scene N|NAME, tap C R, drag C R C R ..., click FUNCTION [OBJECT], "
		+ "click OnClick OBJECT, pause on|off, wait SECONDS, show";

	public static void Start() {
		// The device's locale decides the currency format of the US amounts.
		var culture = CultureInfo.CreateSpecificCulture("en-US");
		// Setting the default covers threads created later, and the next line covers the thread
		// already running.
		CultureInfo.DefaultThreadCurrentCulture = culture;
		CultureInfo.CurrentCulture = culture;
		Scenes.Register();
		// LoadLevelNow builds at once instead of at the end of a frame, so the scene exists before
		// the first command is read.
		Application.LoadLevelNow(0);
	}

	public static void Execute(string line) {
		// A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps, so a
		// blank line gives no arguments and prints the help.
		var args = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (args.Length == 0) {
			Console.WriteLine(Help);
			return;
		}
		switch (args[0]) {
		case "scene":
			// Any argument count other than two, or an unknown scene, gives -1 and falls through
			// to the help text.
			int level = args.Length == 2 ? SceneIndex(args[1]) : -1;
			if (level < 0)
				break;
			// LoadLevel only records the level; the frame run next carries out the load at its
			// end.
			Application.LoadLevel(level);
			Engine.RunFrame();
			return;
		case "tap":
		case "drag":
			var cells = new List<Vector3>();
			// Reads column/row pairs and stops at the first pair that is not two integers.
			for (int i = 1; i + 1 < args.Length; i += 2) {
				int c, r;
				if (!int.TryParse(args[i], out c) || !int.TryParse(args[i + 1], out r))
					break;
				cells.Add(Cell(c, r));
			}
			// The count check rejects a stray or unparsed argument: "drag 0 0 1 0 x" gives 2 cells
			// and 6 arguments, not 5, so the help is printed. A tap must have exactly one cell.
			if (cells.Count == 0 || args.Length != cells.Count * 2 + 1 || (args[0] == "tap" && cells.Count != 1))
				break;
			var manager = GameManager();
			if (manager == null) {
				Console.WriteLine("no game manager in this scene");
				return;
			}
			// Down goes to the first cell, a Move to each later cell, and Up to the last one, in
			// the order a finger would produce them.
			manager.SendMessage("OnFingerDown", new FingerGestures.Events.FingerDown { Position = cells[0] });
			for (int i = 1; i < cells.Count; i++)
				manager.SendMessage("OnFingerMove", new FingerGestures.Events.FingerMove { Position = cells[i] });
			manager.SendMessage("OnFingerUp", new FingerGestures.Events.FingerUp { Position = cells[cells.Count - 1] });
			if (args[0] == "tap")
				manager.SendMessage("OnFingerTap", new FingerGestures.Events.Tap { Position = cells[0] });
			Engine.RunFrame();
			return;
		case "click":
			if (args.Length < 2 || args.Length > 3)
				break;
			GameObject sender = null;
			if (args.Length == 3) {
				// Find prefers an active object of that name over an inactive one.
				sender = Find(go => go.name == args[2]);
				if (sender == null) {
					Console.WriteLine("no object named " + args[2]);
					return;
				}
			}
			// "click OnClick OBJECT" sends OnClick to the object itself; any other function goes
			// to the ButtonManager's object, with the named object as its argument if one was
			// given.
			if (args[1] == "OnClick" && sender != null) {
				sender.SendMessage("OnClick");
			} else {
				var buttons = Find(go => go.GetComponent<ButtonManager>() != null);
				if (buttons == null) {
					Console.WriteLine("no ButtonManager in this scene");
					return;
				}
				if (sender != null)
					buttons.SendMessage(args[1], sender);
				else
					buttons.SendMessage(args[1]);
			}
			Engine.RunFrame();
			return;
		case "pause":
			if (args.Length != 2 || (args[1] != "on" && args[1] != "off"))
				break;
			// The pause message is delivered at once to the active behaviours, and the following
			// frame lets them react.
			Engine.SendApplicationPause(args[1] == "on");
			Engine.RunFrame();
			return;
		case "wait":
			float seconds;
			// Parsed with the invariant culture, so "0.5" is read the same whatever culture is in
			// force.
			if (args.Length != 2 || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
				break;
			Wait(seconds);
			return;
		case "show":
			Console.Write(Show());
			return;
		}
		Console.WriteLine(Help);
	}

	/// <summary>Runs frames in real time for the given number of seconds.</summary>
	public static void Wait(float seconds) {
		// Wall-clock deadline; the do-while runs at least one frame even for zero or negative
		// seconds, sleeping 10 ms between frames.
		var end = DateTime.Now.AddSeconds(seconds);
		do {
			Engine.RunFrame();
			Thread.Sleep(10);
		} while (DateTime.Now < end);
	}

	public static string Show() {
		var sb = new StringBuilder();
		var objects = Engine.Objects.Where(go => go != null).ToList();
		sb.AppendLine("scene: " + Application.loadedLevelName);

		// The board, top row first: the value of the touchable coin lying at each cell's centre.
		bool euro = Application.loadedLevelName == "EuroMode";
		// Layer 8 is the coin layer Scenes puts coin prefabs on; only coins that can be touched
		// are drawn.
		var coins = objects.Where(go => go.activeInHierarchy && go.layer == 8)
			.Select(go => go.GetComponent<Coin>())
			.Where(c => c != null && c.coinCanBeTouched).ToList();
		// Five rows by five columns, rows counted down from 4 so that the top row prints first.
		for (int r = 4; r >= 0; r--) {
			var row = new List<string>();
			for (int c = 0; c < 5; c++) {
				var centre = Cell(c, r);
				// The coin's own z is copied into the centre, so only the x/y distance counts, and
				// it must be under 5 units.
				var coin = coins.FirstOrDefault(k => Vector3.Distance(k.transform.position, new Vector3(centre.x, centre.y, k.transform.position.z)) < 5);
				string cell = ".";
				if (coin != null) {
					// A cell reads as the coin's value followed by markers: "*" for shiny, "+" for
					// time, and "-" when its collider is turned off.
					cell = (euro ? coin.EuroCoinValue : coin.CoinValue).ToString();
					if (coin.state == CoinState.STATE_SHINY)
						cell += "*";
					else if (coin.state == CoinState.STATE_TIME)
						cell += "+";
					var box = coin.GetComponent<BoxCollider>();
					if (box != null && !box.enabled)
						cell += "-";
				}
				// Fixed five-character columns; TrimEnd on the joined row removes the padding
				// after the last coin.
				row.Add(cell.PadRight(5));
			}
			sb.AppendLine(string.Join("", row).TrimEnd());
		}

		foreach (var go in objects.Where(go => go.activeInHierarchy)) {
			var label = go.GetComponent<UILabel>();
			if (label != null && label.enabled && label.alpha > 0)
				sb.AppendLine("label " + go.name + ": " + (label.text ?? "").Replace("\n", "\\n"));
			var sprite = go.GetComponent<UISprite>();
			// Filled sprites, such as the achievement progress bars, are left out of the list.
			if (sprite != null && !(sprite is UIFilledSprite) && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName) && sprite.alpha > 0)
				sb.AppendLine("sprite " + go.name + ": " + sprite.spriteName);
		}

		var windows = new List<GameObject>();
		var bm = FindComponent<ButtonManager>(objects);
		if (bm != null) {
			// Only windows the ButtonManager knows about are listed; fields not set in this scene
			// stay null and are filtered out below.
			windows.AddRange(new[] { bm.settingsMenu, bm.achievementsWindow, bm.resultsWindow, bm.confirmWindow,
				bm.euroWindow, bm.kidsWindow, bm.fbWindow, bm.credWindow });
			// Credit pages are children of the credits window, so they are listed as separate open
			// windows while they stay active.
			if (bm.credWindow != null)
				windows.AddRange(objects.Where(go => go.transform.parent == bm.credWindow.transform && go.name.StartsWith("CreditsPage")));
		}
		var rm = FindComponent<ResultsManager>(objects);
		if (rm != null)
			windows.Add(rm.resultsWindow);
		// Distinct is needed because board scenes give ButtonManager and ResultsManager the same
		// results window.
		var open = windows.Where(w => w != null && w.activeInHierarchy).Distinct().Select(w => w.name).ToList();
		sb.AppendLine("open: " + (open.Count > 0 ? string.Join(", ", open) : "none"));

		var audio = FindComponent<AudioManager>(objects);
		if (audio != null) {
			// Music mute is read from the AudioSource on the AudioManager's object; the sfx mute
			// is the manager's own flag.
			var source = audio.GetComponent<AudioSource>();
			sb.AppendLine(string.Format("music muted: {0}, sfx muted: {1}",
				source != null && source.mute ? "yes" : "no", audio.muteSfx ? "yes" : "no"));
		}
		return sb.ToString();
	}

	// ---- helpers ----

	static Vector3 Cell(int c, int r) {
		// Column spacing 142 and row spacing 143 from an origin of (76, 220): Cell(0, 0) is (76,
		// 220) and Cell(4, 4) is (644, 792).
		return new Vector3(c * 142 + 76, r * 143 + 220);
	}

	static int SceneIndex(string s) {
		int i;
		// A number out of range gives -1, so LoadLevel is never asked for a level that was not
		// registered.
		if (int.TryParse(s, out i))
			return i >= 0 && i < sceneNames.Length ? i : -1;
		// Names match ignoring case; FindIndex gives -1 when none matches.
		return Array.FindIndex(sceneNames, n => string.Equals(n, s, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>The first live object that matches, an active one if there is one.</summary>
	static GameObject Find(Func<GameObject, bool> match) {
		GameObject inactive = null;
		// Returns the first active match at once, and otherwise the first inactive one it passed,
		// or null.
		foreach (var go in Engine.Objects.ToList()) {
			if (go == null || !match(go))
				continue;
			if (go.activeInHierarchy)
				return go;
			if (inactive == null)
				inactive = go;
		}
		return inactive;
	}

	static T FindComponent<T>(List<GameObject> objects) where T : Component {
		// Same preference as Find, but over the list the caller already holds: the first active
		// holder of T, otherwise any holder.
		var go = objects.FirstOrDefault(o => o.activeInHierarchy && o.GetComponent<T>() != null)
			?? objects.FirstOrDefault(o => o.GetComponent<T>() != null);
		return go != null ? go.GetComponent<T>() : null;
	}

	/// <summary>The live object holding the scene's game manager (Manager, EuroManager or TutorialManager).</summary>
	static GameObject GameManager() {
		// Whichever of the three managers the current scene has.
		return Find(go => go.GetComponent<Manager>() != null || go.GetComponent<EuroManager>() != null
			|| go.GetComponent<TutorialManager>() != null);
	}
}
