/*
 * Handles UI button clicks: each handler plays the click sound, then toggles windows, pauses or
 * resumes the game, or loads a scene by build index. In-game handlers use EuroManager when the
 * loaded scene is named EuroMode and Manager otherwise, and check bMenuUp so only one menu can
 * open over a paused game. Quit, tutorial and restart go through a confirmation window, with the
 * pending action kept in confirmType until ConfirmationYes or ConfirmationNo runs. Mute choices
 * are stored on ScoreManager and mirrored into AudioManager and its AudioSource.
 */
using UnityEngine;
using VectrosityDemos;
using Solmerio;

public class ButtonManager : MonoBehaviour {
	
	public GameObject settingsMenu;
	public GameObject achievementsWindow;
	public GameObject achievementsPanel;
	public GameObject resultsWindow;
	public GameObject confirmWindow;
	
	public GameObject euroWindow;
	public GameObject kidsWindow;
	public GameObject fbWindow;
	public GameObject credWindow;
	
	public UILabel sfxToggleImg;
	public UILabel musicToggleImg;

	public UILabel fbText;
	public GameObject fbShareBtn;
	
	public UIButton playBtn;
	public UIButton euroBtn;
	public UIButton kidsBtn;
	public UIButton settBtn;
	public UIButton achiBtn;
	public UIButton faboBtn;

	public Texture2D cursorTexture;
	private CursorMode cursorMode;
	
	/// <summary>
	/// Brings the toggle labels and audio in line with the stored mute flags; an active toggle
	/// label means that channel is muted.
	/// </summary>
	void Awake() {
		
		// Update sound settings.
		if( sfxToggleImg || musicToggleImg ) {
			NGUITools.SetActive( sfxToggleImg.gameObject, MonoSingleton<ScoreManager>.Instance.sfxMute );
			NGUITools.SetActive( musicToggleImg.gameObject, MonoSingleton<ScoreManager>.Instance.musicMute );
			
		}
		
		MonoSingleton<AudioManager>.Instance.muteSfx = MonoSingleton<ScoreManager>.Instance.sfxMute;
		AudioSource audio = MonoSingleton<AudioManager>.Instance.gameObject.GetComponent<AudioSource>( );
		audio.mute = MonoSingleton<ScoreManager>.Instance.musicMute;
	}
	
	/// <summary>
	/// Three cases: settings open over a paused game closes it and resumes; another menu already up
	/// ignores the click; otherwise the game pauses and settings opens.
	/// </summary>
	void MenuBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );

		if (Application.loadedLevelName == "EuroMode") {
			if (MonoSingleton<EuroManager>.Instance.bMenuUp && settingsMenu.activeSelf) {
				MonoSingleton<EuroManager>.Instance.PauseGameForMenu (false);
				NGUITools.SetActive (settingsMenu, false);
			} else if (MonoSingleton<EuroManager>.Instance.bMenuUp) {
				return;
			} else {
				MonoSingleton<EuroManager>.Instance.PauseGameForMenu (true);
				NGUITools.SetActive (settingsMenu, true);
			}
		} else {
			if (MonoSingleton<Manager>.Instance.bMenuUp && settingsMenu.activeSelf) {
				MonoSingleton<Manager>.Instance.PauseGameForMenu (false);
				NGUITools.SetActive (settingsMenu, false);
			} else if (MonoSingleton<Manager>.Instance.bMenuUp) {
				return;
			} else {
				MonoSingleton<Manager>.Instance.PauseGameForMenu (true);
				NGUITools.SetActive (settingsMenu, true);
			}
		}
	}
	
	/// <summary>
	/// Closing returns early; opening pauses the game and falls through to refresh the window
	/// before it is shown.
	/// </summary>
	void AchievementsBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		if (Application.loadedLevelName == "EuroMode") {
			if (MonoSingleton<EuroManager>.Instance.bMenuUp && achievementsWindow.activeSelf) {
				MonoSingleton<EuroManager>.Instance.PauseGameForMenu (false);
				NGUITools.SetActive (achievementsWindow, false);
				NGUITools.SetActive (achievementsPanel, false);
				return;
			} else if (MonoSingleton<EuroManager>.Instance.bMenuUp) {
				return;
			} else {
				MonoSingleton<EuroManager>.Instance.PauseGameForMenu (true);
			}

		} else {
			if (MonoSingleton<Manager>.Instance.bMenuUp && achievementsWindow.activeSelf) {
				MonoSingleton<Manager>.Instance.PauseGameForMenu (false);
				NGUITools.SetActive (achievementsWindow, false);
				NGUITools.SetActive (achievementsPanel, false);
				return;
			} else if (MonoSingleton<Manager>.Instance.bMenuUp) {
				return;
			} else {
				MonoSingleton<Manager>.Instance.PauseGameForMenu (true);
			}
		}
		// Refreshed before activation so the rows show current scores rather than those read when
		// the window was built.
		MonoSingleton<AchievementWindow>.Instance.UpdateAchievementWindow();
		NGUITools.SetActive (achievementsWindow, true);
		NGUITools.SetActive (achievementsPanel, true);
	}
	
	void ResumeBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );

		if (Application.loadedLevelName == "EuroMode") {
			MonoSingleton<EuroManager>.Instance.PauseGameForMenu (false);
		} else {
			MonoSingleton<Manager>.Instance.PauseGameForMenu (false);
		}
		NGUITools.SetActive( settingsMenu, false );
	}
	
	/// <summary>
	/// Restart needs confirmation; confirmType 3 makes ConfirmationYes restart in place.
	/// </summary>
	void RestartBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		confirmWindow.SetActive( true );
		confirmType = 3;
		
		settingsMenu.SetActive( false );
	}

	void TutorialBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );

		// On the main menu no game is running, so the tutorial scene loads without asking.
		if (Application.loadedLevelName == "MainMenu") {
			Application.LoadLevel( 2 );
		} else {
			confirmWindow.SetActive( true );
			confirmType = 2;
			settingsMenu.SetActive( false );
		}
	}

	void QuitBtnClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		confirmWindow.SetActive( true );
		confirmType = 1;
		
		settingsMenu.SetActive( false );
	}
	
	/// <summary>
	/// sfxMute is computed from the label state before it flips, so it ends equal to the new label
	/// state: label shown means muted.
	/// </summary>
	void ToggleSfxBtnClick( GameObject sender ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		// Find the toggle image and toggle it.
		UILabel toggleImg = sender.GetComponentsInChildren<UILabel>( true )[0];
		MonoSingleton<ScoreManager>.Instance.sfxMute = !toggleImg.gameObject.activeSelf;
		
		// Toggle sound settings.
		NGUITools.SetActive( toggleImg.gameObject, !toggleImg.gameObject.activeSelf );
		MonoSingleton<AudioManager>.Instance.muteSfx = MonoSingleton<ScoreManager>.Instance.sfxMute;
	}
	
	/// <summary>
	/// Same rule as the effects toggle; the AudioSource mute is read after the flip, so it matches
	/// the label.
	/// </summary>
	void ToggleMusicBtnClick( GameObject sender ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		// Find the toggle image and toggle it.
		UILabel toggleImg = sender.GetComponentsInChildren<UILabel>( true )[0];
		MonoSingleton<ScoreManager>.Instance.musicMute = !toggleImg.gameObject.activeSelf;
		
		// Toggle sound settings.
		NGUITools.SetActive( toggleImg.gameObject, !toggleImg.gameObject.activeSelf );
		AudioSource audio = MonoSingleton<AudioManager>.Instance.gameObject.GetComponent<AudioSource>( );
		audio.mute = toggleImg.gameObject.activeSelf;
	}
	
	/// <summary>
	/// Hides the page that contains the clicked button.
	/// </summary>
	void NextPage( GameObject sender ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		GameObject currPage = sender.transform.parent.gameObject;
		currPage.SetActive( false );
	}
	
	/// <summary>
	/// The endcap is removed before loading scene 0, as in the other handlers that leave a game
	/// scene.
	/// </summary>
	void OnBackToMenuClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );

		NGUITools.SetActive( resultsWindow, false );
		VectrosityEndcap.RemoveEndcap();
		Application.LoadLevel( 0 );

	}
	
	/// <summary>
	/// The game is unpaused before RestartGame runs.
	/// </summary>
	void OnRestartGameClick( ) {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		NGUITools.SetActive( resultsWindow, false );

		if (Application.loadedLevelName == "EuroMode") {
			MonoSingleton<EuroManager>.Instance.PauseGameForMenu (false);
			MonoSingleton<EuroManager>.Instance.RestartGame ();
		} else {
			MonoSingleton<Manager>.Instance.PauseGameForMenu (false);
			MonoSingleton<Manager>.Instance.RestartGame ();
		}
	}


	//Main Menu NGUI Button Functions
	void MainPlayBtn(){
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );

		// Players without the HasCompletedTutorial flag go to scene 2 first; others go straight to
		// scene 1.
		if (!PlayerPrefsX.GetBool( "HasCompletedTutorial" ) ) {
			Application.LoadLevel( 2 );
		} else {
			Application.LoadLevel( 1 );
		}

	}

	/// <summary>
	/// Each main-menu window toggle flips all six menu buttons, so they are disabled while a window
	/// is open and enabled again when it closes; this relies on every open being followed by a
	/// matching close.
	/// </summary>
	void EuroPlayBtn(){
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		disableEnableMenuButtons();
		if(euroWindow.activeSelf){
			NGUITools.SetActive( euroWindow, false);
		}else{
			NGUITools.SetActive( euroWindow, true);
		}
	}
				
	void MainMenuSettings(){
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		disableEnableMenuButtons();
		if(settingsMenu.activeSelf){
			NGUITools.SetActive( settingsMenu, false );
		}else {
				NGUITools.SetActive( settingsMenu, true);
		}
	}

	void MainMenuAchievements(){
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		disableEnableMenuButtons();
		if(achievementsWindow.activeSelf){
			NGUITools.SetActive( achievementsWindow, false );
			NGUITools.SetActive( achievementsPanel, false );
		}else {
			MonoSingleton<AchievementWindow>.Instance.UpdateAchievementWindow();
			NGUITools.SetActive( achievementsWindow, true );
			NGUITools.SetActive( achievementsPanel, true );
		}
	}
	
	void TutorialDoneBtn(){
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		
		// Setting the flag here makes MainPlayBtn skip the tutorial from now on.
		if (!PlayerPrefsX.GetBool( "HasCompletedTutorial" ) ) {
			PlayerPrefsX.SetBool( "HasCompletedTutorial" , true );
		}
		VectrosityEndcap.RemoveEndcap();
		Application.LoadLevel( 1 );
		
	}
	
	/// <summary>
	/// Pending confirmation action: 1 quits to scene 0, 2 loads the tutorial scene 2, 3 restarts
	/// the current game; 0 means none.
	/// </summary>
	int confirmType = 0;
	
	/// <summary>
	/// The checks are separate ifs, but only one value can match.
	/// </summary>
	void ConfirmationYes() {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		if (confirmType == 1) {
			VectrosityEndcap.RemoveEndcap();
			Application.LoadLevel(0);
		}
		
		if (confirmType == 2) {
			// The endcap is removed only when leaving a game scene, not when starting from the
			// main menu.
			if (Application.loadedLevelName != "MainMenu") {
				VectrosityEndcap.RemoveEndcap();
			}
			Application.LoadLevel(2);
		}
		
		if (confirmType == 3) {
			// The confirmation and settings windows are closed by hand because this action stays
			// in the scene instead of loading another.
			confirmWindow.SetActive( false );
			NGUITools.SetActive( settingsMenu, false );

			if (Application.loadedLevelName == "EuroMode") {
				MonoSingleton<EuroManager>.Instance.PauseGameForMenu (false);
				MonoSingleton<EuroManager>.Instance.RestartGame ();
			} else {
				MonoSingleton<Manager>.Instance.PauseGameForMenu (false);
				MonoSingleton<Manager>.Instance.RestartGame ();
			}
		}
	}
	
	/// <summary>
	/// Cancelling returns to the settings menu, which the confirming handlers had hidden.
	/// </summary>
	void ConfirmationNo() {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		settingsMenu.SetActive( true );
		confirmWindow.SetActive( false );
	}
	
	/// <summary>
	/// Each button is inverted on its own, relative to its current state, rather than all being set
	/// to one shared value.
	/// </summary>
	void disableEnableMenuButtons() {
		if (!playBtn.isEnabled) { 
			playBtn.isEnabled = true; 
		} else {
			playBtn.isEnabled = false;
		}
		
		if (!euroBtn.isEnabled) { 
			euroBtn.isEnabled = true; 
		} else { 
			euroBtn.isEnabled = false; 
		}
		
		if (!kidsBtn.isEnabled) { 
			kidsBtn.isEnabled = true; 
		} else {
			kidsBtn.isEnabled = false;
		}
		
		if (!settBtn.isEnabled) { 
			settBtn.isEnabled = true; 
		} else {
			settBtn.isEnabled = false;
		}
		
		if (!achiBtn.isEnabled) { 
			achiBtn.isEnabled = true; 
		} else { 
			achiBtn.isEnabled = false;
		}
		
		if (!faboBtn.isEnabled) { 
			faboBtn.isEnabled = true; 
		} else { 
			faboBtn.isEnabled = false;
		}
	}
	
	void KidsBtn() {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		disableEnableMenuButtons();
		if(kidsWindow.activeSelf){
			NGUITools.SetActive( kidsWindow, false);
		}else {
			NGUITools.SetActive( kidsWindow, true );
		}
	}
	
	void FBBtn() {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		// The prompt text and share button are restored every time the window is toggled.
		fbText.text = "Tell your friends\nabout this game\non facebook!";
		NGUITools.SetActive( fbShareBtn, true );
		disableEnableMenuButtons();
		if(fbWindow.activeSelf){
			NGUITools.SetActive( fbWindow, false);
		}else {
			NGUITools.SetActive( fbWindow, true );
		}
	}
	
	/// <summary>
	/// Credits replace the settings menu while shown and bring it back when closed.
	/// </summary>
	void CredBtn() {
		MonoSingleton<AudioManager>.Instance.PlaySound( MonoSingleton<AudioManager>.Instance.buttonClickSound );
		disableEnableMenuButtons();
		if(credWindow.activeSelf){
			NGUITools.SetActive( credWindow, false);
			NGUITools.SetActive ( settingsMenu, true );
		}else {
			NGUITools.SetActive( credWindow, true );
			NGUITools.SetActive ( settingsMenu, false );
		}
	}

	/// <summary>
	/// ExternalEval runs the script in the hosting web page, opening the store page in the same
	/// window.
	/// </summary>
	void AppleLink() {
		Application.ExternalEval("window.open('https://itunes.apple.com/us/app/idYOUR_APP_ID?mt=8','_top')");
	}
	void GoogleLink() {
		Application.ExternalEval("window.open('https://play.google.com/store/apps/details?id=YOUR_APP_ID','_top')");

	}

	/// <summary>
	/// The hotspot sits at the texture's top-left corner, and cursorMode keeps its default value
	/// because nothing assigns it.
	/// </summary>
	void ChangeCursor(){
		Cursor.SetCursor(cursorTexture, Vector2.zero, cursorMode);
	}

	/// <summary>
	/// A null texture restores the system cursor.
	/// </summary>
	void ChangeCursorBack(){
		Cursor.SetCursor(null, Vector2.zero, cursorMode);
	}

	void FBLink() {
		Application.ExternalEval("window.open('https://www.facebook.com/YOUR_PAGE_ID','_top')");
	}
}
