using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Example;

/// <summary>
/// Runs the game in real time and carries out one command line from standard input between frames,
/// until the input has ended.
/// </summary>
public static class Program {

	public static void Main() {
		Host.Start();
		var queue = new ConcurrentQueue<string>();
		var ended = new ManualResetEventSlim();
		var reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null)
				queue.Enqueue(line);
			ended.Set();
		});
		reader.IsBackground = true;
		reader.Start();

		while (true) {
			// Unity logs a script's exception and goes on with the next frame.
			try {
				Engine.RunFrame();
				string line;
				if (queue.TryDequeue(out line)) {
					if (line.Trim().Length > 0) {
						Console.WriteLine("> " + line);
						Host.Execute(line);
					}
				} else if (ended.IsSet && queue.IsEmpty) {
					break;
				}
			} catch (Exception e) {
				Console.WriteLine("exception: " + e);
			}
			Thread.Sleep(15);
		}
		// Unity saves the prefs when the application quits.
		PlayerPrefs.Save();
	}
}
