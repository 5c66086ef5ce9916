using UnityEngine;
using Xunit;

public class SoundTests : Play
{
	static bool MusicMuted() { return MonoSingleton<AudioManager>.Instance.GetComponent<AudioSource>().mute; }

	[Fact]
	public void TogglesMuteSaveAndApplyInEveryScene() {
		Do("click MainMenuSettings");
		Do("click ToggleSfxBtnClick SfxButton");
		Wait(0.1f);
		Assert.True(PlayerPrefsX.GetBool("SfxMute"));
		Assert.Equal("SFX OFF", Label("SfxOff"));
		Assert.False(MusicMuted());

		// The next click is silent.
		Assert.DoesNotContain("sound:", Do("click ToggleMusicBtnClick MusicButton", "wait 0.1"));
		Assert.True(MusicMuted());
		Assert.True(PlayerPrefsX.GetBool("MusicMute"));
		Assert.Equal("MUSIC OFF", Label("MusicOff"));

		// A new scene reads both flags: not even the coins dropping are heard.
		Assert.DoesNotContain("sound:", Do("scene Game", "wait 0.3"));
		Assert.Contains("music muted: yes, sfx muted: yes", Do("show"));

		Do("click MenuBtnClick");
		Assert.Equal("SFX OFF", Label("SfxOff"));
		// Unmuting is itself silent (the click sound is dropped before the flag changes); the next click is heard.
		Assert.DoesNotContain("sound:", Do("click ToggleSfxBtnClick SfxButton", "wait 0.1"));
		Assert.Contains("sound: buttonClickSound", Do("click ToggleMusicBtnClick MusicButton", "wait 0.1"));
		Assert.False(PlayerPrefsX.GetBool("SfxMute"));
		Assert.False(PlayerPrefsX.GetBool("MusicMute"));
		Assert.Contains("music muted: no, sfx muted: no", Do("show"));
		Assert.Null(Label("SfxOff"));
	}
}
