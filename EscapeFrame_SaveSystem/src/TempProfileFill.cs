/*
 * On Start, sets the game manager's current player profile to "Debug".
 */
using UnityEngine;
public class TempProfileFill : MonoBehaviour {
	private void Start() {
		WELTERIX.BepInPlug.GameManager.EFGameManager.CurPlayerProfile = "Debug";
	}
	private void Update() {
	}
}
