/*
 * Logs, then restarts the game through the Manager singleton when clicked.
 */
using UnityEngine;
using Solmerio;

public class GameOverBtn : MonoBehaviour {
	
	void OnClick( ) {
		Debug.Log( "Restarting game!" );
		MonoSingleton<Manager>.Instance.RestartGame( );
	}
}
