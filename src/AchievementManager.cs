using UnityEngine;
using System.Collections;
using Solmerio;
using System.Xml;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// A class to hold an achievement.
/// </summary>
public class Achievement {
	public string displayName;
	public string scoreProperty;
	public string scoreVariable;
	public string achievementUnit;
	public int[] levels;
}

/// <summary>
/// Lives as a singleton. Achievements are keyed by scoreProperty, so each property name may appear
/// only once in the list; a duplicate makes Dictionary.Add throw in Start.
/// </summary>
public sealed class AchievementManager : MonoSingleton<AchievementManager> {

	public GameObject achievementPopup;
	public GameObject achievementPanel;

	/// <summary>
	/// Texts waiting to be shown. The front entry is the box on screen and stays queued until its
	/// box is destroyed, so Count of 1 or more means a display loop is running.
	/// </summary>
	private Queue<string> boxesToDisplay = new Queue<string> ();
	
	/// <summary>
	/// Maps a getter key to a function returning the current value from ScoreManager. Keys are
	/// reached through scoreProperties, so a variable whose key has no entry here throws
	/// KeyNotFoundException when its level is read.
	/// </summary>
	private static Dictionary<string, Func<int>> scoreFuncs = new Dictionary<string, Func<int>> 
	{
		{ "set_Score", 				() => MonoSingleton<ScoreManager>.Instance.Score },
		{ "set_TotalAmountCollected", 	() => MonoSingleton<ScoreManager>.Instance.CumulativeAmountCollected () },
		{ "set_NumCoinsCollected", 		() => MonoSingleton<ScoreManager>.Instance.CumulativeNumCoinsCollected () },
		{ "set_BonusCoinsCollected", 	() => MonoSingleton<ScoreManager>.Instance.CumulativeBonusCoinsCollected () },
		{ "set_ExtraSeconds", 			() => MonoSingleton<ScoreManager>.Instance.CumulativeExtraSecondsCollected () },
		{ "set_GamesPlayed", 				() => MonoSingleton<ScoreManager>.Instance.CumulativeGamesPlayed () },
		{ "set_NumVarietyMatches", 		() => MonoSingleton<ScoreManager>.Instance.CumulativeNumVarietyMatches () },
		{ "set_NumFiveTimesMatches", 	() => MonoSingleton<ScoreManager>.Instance.CumulativeNumFiveTimesMatches () },
		{ "get_HighScore", 				() => MonoSingleton<ScoreManager>.Instance.HighScore () },
		{ "get_EuroHighScore",			() => MonoSingleton<ScoreManager>.Instance.EuroHighScore( ) }
	};
	
	/// <summary>
	/// Maps a score_variable name from the XML to a key in scoreFuncs. Several keys here have no
	/// scoreFunc, so only variables whose key appears in both tables can be used.
	/// </summary>
	private static Dictionary<string, string> scoreProperties  = new Dictionary<string, string> 
	{
		{ "Score", 					"set_Score" },
		{ "LastAmountCollected", 	"set_LastAmountCollected" },
		{ "TotalAmountCollected", 	"set_TotalAmountCollected" },
		{ "LongestChain", 			"set_LongestChain" },
		{ "CoinsCollected", 		"set_CoinsCollected" },
		{ "BonusCoinsCollected", 	"set_BonusCoinsCollected" },
		{ "ExtraSeconds", 			"set_ExtraSeconds" },
		{ "GamesPlayed", 				"set_GamesPlayed" },
		{ "Round", 					"set_Round" },
		{ "LargestMatchTotal", 		"set_LargestMatchTotal" },
		{ "NumVarietyMatches", 		"set_NumVarietyMatches" },
		{ "NumFiveTimesMatches", 	"set_NumFiveTimesMatches" },
		{ "NumCoinsCollected", 		"set_NumCoinsCollected" },
		{ "HighScore", 				"get_HighScore" },
		{ "EuroHighScore",			"get_EuroHighScore"}
	};

	/// <summary>
	/// Keyed by the PropertyChanged name, which is matched against score_property in the XML.
	/// </summary>
	public Dictionary<string, Achievement> achievements;
	/// <summary>
	/// Last level already announced for each achievement. It is seeded in Start with the level
	/// reached at load, so levels already reached show no popup.
	/// </summary>
	public Dictionary<Achievement, int> achievementLevels;
	public Achievement[] achievementList;
	public TextAsset xmlAchievementList;

	/// <summary>
	/// Parses the achievements from an xml file.
	/// </summary>
	/// <returns>The achievements from XML.</returns>
	public Achievement[] parseAchievementsFromXML() {

		// Initialize a big list of achievements; we'll copy over to a small list at the end of this function.
		Achievement[] tempAchievements = new Achievement[20];

		// Parsed from the bundled TextAsset text rather than a file path, so it works on every
		// build target.
		XmlDocument doc = new XmlDocument();
		// With no resolver, external DTDs and entities are never fetched while loading.
		doc.XmlResolver = null;
		doc.Load(new StringReader(xmlAchievementList.text));

		// Find all the nodes with an achievement object.
		XmlNodeList achievementNodes = doc.SelectNodes("//achievement_list/achievement");

		// Holds at most 20 achievements; a 21st node indexes past the temp array and throws.
		int numAchievements = 0;

		// For each node containing an achievement...
		foreach (XmlNode n in achievementNodes) {
			tempAchievements[numAchievements] = new Achievement();

			// Display name.
			XmlNode displayName = n["display_name"];
			// Each achievement node must have display_name, score_property, score_variable, unit
			// and levels children; a missing one gives a null node and throws here.
			tempAchievements[numAchievements].displayName = displayName.InnerXml;

			// Score property that we're monitoring.
			XmlNode scoreProperty = n["score_property"];
			tempAchievements[numAchievements].scoreProperty = scoreProperty.InnerXml;

			// Score variable that we're monitoring.
			XmlNode scoreVariable = n["score_variable"];
			tempAchievements[numAchievements].scoreVariable = scoreVariable.InnerXml;

			// Unit that the achievement is measured in.
			XmlNode unit = n["unit"];
			tempAchievements[numAchievements].achievementUnit = unit.InnerXml;

			// Array of levels.
			int levelIndex = 0;
			// Always nine slots. With fewer than nine level nodes the rest stay 0, and any value
			// of 0 or more then counts as the top level. More than nine throws.
			tempAchievements[numAchievements].levels = new int[9];

			// For each node containing an achievement level...
			foreach (XmlNode l in n["levels"].ChildNodes) {
				// Level values must be integer text in ascending order, because
				// GetAchievementLevel scans from the top down.
				tempAchievements[numAchievements].levels[levelIndex] = int.Parse(l.InnerText);
				levelIndex++;
			}

			numAchievements++;
		}
		
		// Trims the array to the number of nodes actually read.
		Achievement[] finalAchievements = new Achievement[numAchievements];
		Array.Copy (tempAchievements, finalAchievements, numAchievements);
		return finalAchievements;

	}
	
	/// <summary>
	/// Adds an achievement to the list of notifications to show.
	/// </summary>
	/// <param name="a">The achievement.</param>
	public void AddAchievementBoxToQueue(Achievement a) {
		string achievementText;
		// The level announced is the one after the last announced, which is below the level reached
		// when a change jumps several.
		int levelValue = a.levels[achievementLevels[a]];

		// "$" amounts are stored in cents; 1250 shows as 12.50 in the device's currency format.
		if (a.achievementUnit == "$") {
			achievementText = string.Format("{0} - {1:c}", a.displayName, levelValue/100f);	
		}  else {
			achievementText = string.Format("{0} - {1} {2}", a.displayName, levelValue, a.achievementUnit);
		}

		boxesToDisplay.Enqueue(achievementText);
		
		// Starts the display loop only when this is the only entry, so boxes show one at a time in
		// order.
		if (boxesToDisplay.Count <= 1) {
			StartCoroutine(ShowAchievementBox());
		}
	}

	/// <summary>
	/// Shows the achievement box and removes it after a while.
	/// </summary>
	/// <returns>The achievement box.</returns>
	private IEnumerator ShowAchievementBox() {
		if (boxesToDisplay.Count > 0) {

			// Peek, not Dequeue: the entry has to stay queued while shown so
			// AddAchievementBoxToQueue does not start a second loop.
			string achievementText = boxesToDisplay.Peek();

			GameObject achievementBox = NGUITools.AddChild(achievementPanel, this.achievementPopup);
			// The popup sits at a fixed offset inside achievementPanel.
			achievementBox.transform.localPosition = new Vector3(0f, -523f, 0f);

			// The prefab must hold at least two UILabels; the second gets the text.
			achievementBox.GetComponentsInChildren<UILabel>()[1].text = achievementText;

			yield return new WaitForSeconds(1f);

			UIWidget[] components = achievementBox.GetComponentsInChildren<UIWidget>();
			foreach (var w in components) {
				// Fades every widget to transparent over one second, matching the wait that
				// follows.
				TweenAlpha.Begin(w.gameObject, 1f, 0f);
			}

			yield return new WaitForSeconds(1f);
			
			Destroy(achievementBox);
			// Dequeues only after the box is gone, then recurses to show the next one. On an empty
			// queue the coroutine ends at once.
			boxesToDisplay.Dequeue();
			StartCoroutine(ShowAchievementBox());
		}
	}

	/// <summary>
	/// Called when the score manager's properties change.
	/// Checks to see if any achievement has been gained and displays it if true.
	/// </summary>
	/// <param name="sender">ScoreManager instance.</param>
	/// <param name="e">Event arguments.</param>
	private void LogPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		Achievement thisAchievement;

		try {
			// Properties with no achievement are ignored.
			thisAchievement = achievements[e.PropertyName];
		} 
		catch (KeyNotFoundException) {
			return;
		}
		
		// Rises by one per event even when the value jumped several levels. Later changes to the
		// same property announce the remaining levels one at a time, each with its own value.
		if (GetAchievementLevel(thisAchievement) > achievementLevels[thisAchievement]) {
			AddAchievementBoxToQueue(thisAchievement);
			achievementLevels[thisAchievement]++;
		}
	}

	/// <summary>
	/// ScoreManager must already exist, since PropertyChanged is subscribed before any parsing.
	/// </summary>
	private void Start() {
		// Subscribe to the event saying the ScoreManager changed.
		ScoreManager.Instance.PropertyChanged += LogPropertyChanged;

		// Parse achievements listed in an XML file.
		achievementList = parseAchievementsFromXML();

		// Create a map between achievements and level.
		achievementLevels = new Dictionary<Achievement, int>();
		achievements = new Dictionary<string, Achievement>();
		foreach (Achievement a in achievementList) {
			achievements.Add(a.scoreProperty, a);
			achievementLevels.Add(a, GetAchievementLevel(a));
		}

	}

	/// <summary>
	/// Gets the level of an achievement.
	/// </summary>
	/// <returns>The achievement level.</returns>
	/// <param name="a">Achievement.</param>
	public int GetAchievementLevel(Achievement a) {

		int achievementValue = 0;

		// Throws if the variable name has no entry in either lookup table.
		achievementValue = scoreFuncs [scoreProperties [a.scoreVariable]] ();

		// Check each level of achievement to see if it's been gained yet.
		for (int i = a.levels.Length-1; i >= 0; i--) {
			if (achievementValue >= a.levels[i]) {
				return i+1;
			}
		}

		// No level found - achievement not gained yet.
		return 0;
	}

	/// <summary>
	/// Gets the achievement progress.
	/// </summary>
	/// <returns>The achievement progress.</returns>
	/// <param name="a">The achievement.</param>
	public int GetAchievementCurrentValue(Achievement a) {
		// Same lookup as GetAchievementLevel, without the level scan.
		return scoreFuncs [scoreProperties [a.scoreVariable]] ();
	}

	/// <summary>
	/// Gets the current/highest achievement's goal value.
	/// </summary>
	/// <returns>The current achievement level value.</returns>
	/// <param name="a">The achievement.</param>
	public int GetCurrentAchievementLevelValue(Achievement a) {
		// Called when the level is 0, this indexes levels[-1] and throws.
		return GetNextAchievementLevelValue(a, true);
	}

	/// <summary>
	/// Gets the next achievement's goal value.
	/// </summary>
	/// <returns>The next achievement level value.</returns>
	/// <param name="a">The achievement.</param>
	public int GetNextAchievementLevelValue(Achievement a) {

		return GetNextAchievementLevelValue (a, false);

	}

	/// <summary>
	/// thisLevel true gives the level just reached; false gives the next target. At the top level
	/// both give the top value. With levels 10, 50 and level 1 reached, true gives 10 and false
	/// gives 50.
	/// </summary>
	public int GetNextAchievementLevelValue(Achievement a, bool thisLevel) {

		int achievementToGet = GetAchievementLevel(a);

		// The use has achieved the highest possible level of this achievement.
		// We'll just have to always use this level's value.
		if (achievementToGet == a.levels.Length) {
			return a.levels[achievementToGet-1];
		}

		if (thisLevel) {
			return a.levels[achievementToGet-1];
		} else {
			return a.levels[achievementToGet];
		}

	}

	/// <summary>
	/// Formats the string value of the given achievement progress compared to the next goal.
	/// </summary>
	/// <returns>The current to next achievement.</returns>
	/// <param name="a">The achievement.</param>
	public string FormatCurrentToNextAchievement(Achievement a) {
		return string.Format ("{0} / {1}", GetAchievementCurrentValue (a), GetNextAchievementLevelValue (a));
	}
}
