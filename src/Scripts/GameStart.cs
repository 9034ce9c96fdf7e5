/*
 * Loads the game_startup scene as soon as this component starts.
 */
using UnityEngine;

public class GameStart : MonoBehaviour {
	void Start () {
				Application.LoadLevel("game_startup");
	}
}
