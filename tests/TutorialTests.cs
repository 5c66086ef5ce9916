/*
 * One test plays the tutorial's five steps with fixed drags and taps. After each step it checks
 * the next target and the text sprite shown. It ends with the done button, which sets
 * HasCompletedTutorial and loads Game.
 */
using UnityEngine;
using Xunit;

public class TutorialTests : Play
{
	/// <summary>
	/// Looks for a "sprite &lt;name&gt;: " line in the shown screen.
	/// </summary>
	static bool Shown(string sprite) { return Example.Host.Show().Contains("sprite " + sprite + ": "); }

	[Fact]
	public void FiveStepsThenDoneStartsTheGame() {
		Do("click MainPlayBtn");
		Wait(0.2f);
		Assert.Equal("Tutorial", Application.loadedLevelName);
		GameObject done = MonoSingleton<TutorialManager>.Instance.doneButton;
		Assert.Equal(16, Target());
		Assert.True(Shown("TutorialText1"));
		Assert.False(Shown("TutorialText2"));

		// Each match sets the next step's target and text a second later.
		Do("drag 1 2 2 2 3 2");
		// 1.5 seconds covers the one-second delay before the next step appears.
		Wait(1.5f);
		Assert.Equal(46, Target());
		Assert.True(Shown("TutorialText2"));
		Assert.False(Shown("TutorialText3"));

		Do("drag 3 0 2 1 1 2 2 2");
		Wait(1.5f);
		Assert.Equal(21, Target());
		Assert.True(Shown("TutorialText3"));
		Assert.False(Shown("TutorialText1"));

		// Step 3: tapping the penny spends it from the target, two dimes finish it.
		Do("tap 0 0");
		// The tapped penny takes 1 off the target, 21 to 20, leaving two dimes to match.
		Assert.Equal(20, Target());
		Do("drag 0 2 1 2");
		Wait(1.5f);
		Assert.Equal(47, Target());
		Assert.True(Shown("TutorialText4"));
		Assert.False(done.activeSelf);

		Do("drag 0 2 1 2 2 2 3 2 4 2");
		Wait(1.5f);
		Assert.True(Shown("TutorialText5"));
		// The done button only shows once the fifth step is reached.
		Assert.True(done.activeSelf);

		Assert.False(PlayerPrefsX.GetBool("HasCompletedTutorial"));
		Do("click TutorialDoneBtn");
		Assert.True(PlayerPrefsX.GetBool("HasCompletedTutorial"));
		Assert.Equal("Game", Application.loadedLevelName);
	}
}
