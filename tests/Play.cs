using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;

// The engine stand-in is static state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: each starts the program as the example does, on a PlayerPrefs file of its
/// own, and drives it with the example's commands. What the game prints is kept in Output.
/// </summary>
public abstract class Play : IDisposable
{
	readonly TextWriter console = Console.Out;
	readonly StringWriter output = new StringWriter();
	protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "coin-test-" + Guid.NewGuid() + ".prefs");

	protected Play() {
		Console.SetOut(output);
		PlayerPrefs.FilePath = prefsFile;
		Host.Start();
		Engine.RunFrame();
	}

	public void Dispose() {
		Console.SetOut(console);
		Engine.Reset();
		File.Delete(prefsFile);
	}

	protected string Output { get { return output.ToString(); } }

	/// <summary>Runs example commands, one a line, and returns what they printed.</summary>
	protected string Do(params string[] commands) {
		int start = output.GetStringBuilder().Length;
		foreach (string command in commands) Host.Execute(command);
		return output.ToString().Substring(start);
	}

	protected static void Wait(float seconds) { Host.Wait(seconds); }

	/// <summary>The text of the shown label with this name, or null when none is shown.</summary>
	protected static string Label(string name) {
		string prefix = "label " + name + ": ";
		string line = Host.Show().Split('\n').FirstOrDefault(l => l.StartsWith(prefix));
		return line == null ? null : line.Substring(prefix.Length).TrimEnd('\r');
	}

	protected static bool IsOpen(string window) {
		string line = Host.Show().Split('\n').First(l => l.StartsWith("open: "));
		return line.Substring(6).TrimEnd('\r').Split(new[] { ", " }, StringSplitOptions.None).Contains(window);
	}

	/// <summary>An amount label ("$1.25" or "1,25 €") in cents.</summary>
	protected static int Cents(string text) {
		return int.Parse(new string(text.Where(char.IsDigit).ToArray()), CultureInfo.InvariantCulture);
	}

	protected static int Target() { return Cents(Label("MatchAmountLabel")); }
	protected static int Score() { return int.Parse(Label("ScoreLabel")); }

	/// <summary>The board as shown, cell i = column + 5 * row: the coin's value, 0 where no coin is shown.</summary>
	protected static int[] Board() { return Cells().Select(c => c.Length == 0 ? 0 : int.Parse(c.TrimEnd('*', '+', '-'))).ToArray(); }

	/// <summary>Shiny coins' cells: left alone by the taps that pay a target.</summary>
	protected static List<int> ShinyCells() {
		string[] cells = Cells();
		return Enumerable.Range(0, 25).Where(i => cells[i].Contains("*")).ToList();
	}

	static string[] Cells() {
		string[] rows = Host.Show().Split('\n').Skip(1).Take(5).ToArray();
		var cells = new string[25];
		for (int r = 0; r < 5; r++) {
			string[] row = rows[4 - r].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int c = 0; c < 5; c++) cells[c + 5 * r] = row[c] == "." ? "" : row[c];
		}
		return cells;
	}

	protected static string Cell(int i) { return (i % 5) + " " + (i / 5); }

	protected static bool Neighbours(int a, int b) {
		return a != b && Math.Abs(a % 5 - b % 5) <= 1 && Math.Abs(a / 5 - b / 5) <= 1;
	}

	/// <summary>Cells whose values add up to amount, fewest coins first, leaving out the given cells.</summary>
	protected static List<int> Pay(int[] board, int amount, ICollection<int> leaveOut) {
		var best = new List<int>[amount + 1];
		best[0] = new List<int>();
		for (int i = 0; i < 25; i++) {
			if (board[i] == 0 || leaveOut.Contains(i)) continue;
			for (int s = amount; s >= board[i]; s--)
				if (best[s - board[i]] != null && (best[s] == null || best[s].Count > best[s - board[i]].Count + 1))
					best[s] = best[s - board[i]].Concat(new[] { i }).ToList();
		}
		return best[amount];
	}

	/// <summary>
	/// A chain of neighbouring cells (at most maxLength long) that goal accepts and whose sum can be
	/// reached from the target by tapping other coins; the cells to tap come back in taps.
	/// </summary>
	protected static List<int> FindChain(int[] board, int target, int maxLength, Func<List<int>, bool> goal, out List<int> taps, Func<List<int>, bool> promising = null, ICollection<int> keep = null) {
		var path = new List<int>();
		List<int> found = null, foundTaps = null;
		Action<int> walk = null;
		walk = sum => {
			if (found != null) return;
			if (path.Count >= 2 && goal(path)) {
				List<int> pay = Pay(board, target - sum, keep == null ? path : path.Concat(keep).ToList());
				if (pay != null) {
					found = path.ToList();
					foundTaps = pay;
					return;
				}
			}
			if (path.Count == maxLength || (promising != null && path.Count > 0 && !promising(path))) return;
			for (int next = 0; next < 25; next++) {
				if (board[next] == 0 || path.Contains(next) || sum + board[next] > target) continue;
				if (path.Count > 0 && !Neighbours(path[path.Count - 1], next)) continue;
				path.Add(next);
				walk(sum + board[next]);
				path.RemoveAt(path.Count - 1);
			}
		};
		walk(0);
		taps = foundTaps;
		return found;
	}

	/// <summary>Taps the cells, waiting for a popped coin to leave a column before tapping in it again.</summary>
	protected static void Tap(IEnumerable<int> cells) {
		var columnFree = new Dictionary<int, DateTime>();
		foreach (int i in cells) {
			DateTime free;
			if (columnFree.TryGetValue(i % 5, out free) && free > DateTime.Now) Wait((float)(free - DateTime.Now).TotalSeconds);
			Host.Execute("tap " + Cell(i));
			columnFree[i % 5] = DateTime.Now.AddSeconds(0.6);
		}
		// Let the last coins pop off before anything else touches the board.
		Wait(0.6f);
	}

	protected static void Drag(IEnumerable<int> cells) {
		Host.Execute("drag " + string.Join(" ", cells.Select(Cell)));
		Wait(0.7f);
	}

	/// <summary>Pays the target with a chain the goal accepts (taps first for the rest); the chain, or null.</summary>
	protected static List<int> PlayChain(int maxLength, Func<List<int>, bool> goal, Func<List<int>, bool> promising = null) {
		int[] board = Board();
		List<int> taps;
		List<int> chain = FindChain(board, Target(), maxLength, goal, out taps, promising, ShinyCells());
		if (chain == null) return null;
		if (taps.Count > 0) Tap(taps);
		Drag(chain);
		return chain;
	}
}
