using UnityEngine;
using Solmerio;

/// <summary>
/// Builds one row per achievement under the drag panel, then refreshes those same rows when asked.
/// </summary>
public sealed class AchievementWindow : MonoSingleton<AchievementWindow> {

	public GameObject NGUIDragablePanel;
	public GameObject NGUIAchievementPrefab;
	
	/// <summary>
	/// Indexed by achievement level 0 to 9, matching the nine-slot levels array plus the empty
	/// state.
	/// </summary>
	private static string[] spriteNames 		= new string[] { "BlankMedals720x1200",
		"BronzeMedals1.720x1200",
		"BronzeMedals2.720x1200",
		"BronzeMedals3.720x1200",
		"SilverMedals1.720x1200",
		"SilverMedals2.720x1200",
		"SilverMedals3.720x1200",
		"GoldMedals1.720x1200",
		"GoldMedals2.720x1200",
		"GoldMedals3.720x1200" };

	/// <summary>
	/// Row objects in XML order. UpdateAchievementWindow reuses them by index, so both methods must
	/// see the same list.
	/// </summary>
	private GameObject[] achievements = new GameObject[20];

	private void Start() {

		// Parse achievements listed in an XML file.
		Achievement[] achievementList = MonoSingleton<AchievementManager>.Instance.parseAchievementsFromXML();

		int i = 0;

		foreach (Achievement a in achievementList) {

			// Add a game object to the list.
			GameObject newAchievement = NGUITools.AddChild (NGUIDragablePanel, NGUIAchievementPrefab);
			// Rows are spaced 141 units down from y = 300: row 0 at 300, row 1 at 159, row 2 at
			// 18.
			newAchievement.transform.localPosition = new Vector3 (0, i*-141+300);

			// Set the appropriate sprite for the achievement based on the playerspref.
			UISprite[] AchievementSprites = newAchievement.GetComponentsInChildren<UISprite>( true );
			// The prefab needs at least two UISprites, the fill bar first and the medal second,
			// counting inactive ones.
			AchievementSprites[1].spriteName = spriteNames[ MonoSingleton<AchievementManager>.Instance.GetAchievementLevel(a) ];

			// Set up the text.
			UILabel[] AchievementLabels = newAchievement.GetComponentsInChildren<UILabel> (true);

			AchievementLabels[1].text = a.displayName;
			AchievementLabels[0].text = MonoSingleton<AchievementManager>.Instance.FormatCurrentToNextAchievement(a);

			// Set fill amount to progress towards next target.
			float progress = (float)MonoSingleton<AchievementManager>.Instance.GetAchievementCurrentValue(a) / (float)MonoSingleton<AchievementManager>.Instance.GetNextAchievementLevelValue(a);
			((UIFilledSprite)AchievementSprites[0]).fillAmount = progress;

			achievements[i] = newAchievement;

			i++;
		}

	}

	public void UpdateAchievementWindow() {
		
		// Parse achievements listed in an XML file.
		Achievement[] achievementList = MonoSingleton<AchievementManager>.Instance.parseAchievementsFromXML();
		
		int i = 0;
		
		foreach (Achievement a in achievementList) {
			
			// Relies on Start having created a row for every index.
			GameObject newAchievement = achievements[i];
			
			// Set the appropriate sprite for the achievement based on the playerspref.
			UISprite[] AchievementSprites = newAchievement.GetComponentsInChildren<UISprite>( true );
			AchievementSprites[1].spriteName = spriteNames[ MonoSingleton<AchievementManager>.Instance.GetAchievementLevel(a) ];
			
			// Set up the text.
			UILabel[] AchievementLabels = newAchievement.GetComponentsInChildren<UILabel> (true);
			
			AchievementLabels[1].text = a.displayName;
			AchievementLabels[0].text = MonoSingleton<AchievementManager>.Instance.FormatCurrentToNextAchievement(a);
			
			// Set fill amount to progress towards next target.
			float progress = (float)MonoSingleton<AchievementManager>.Instance.GetAchievementCurrentValue(a) / (float)MonoSingleton<AchievementManager>.Instance.GetNextAchievementLevelValue(a);
			((UIFilledSprite)AchievementSprites[0]).fillAmount = progress;

			achievements[i] = newAchievement;
			
			i++;
		}
	}

}
