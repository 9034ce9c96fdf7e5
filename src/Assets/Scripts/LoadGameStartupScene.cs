/*
 * Requests the game_startup scene load on every frame while enabled.
 */
using UnityEngine;

internal class LoadGameStartupScene : MonoBehaviour
{
	private void Update()
	{
		Application.LoadLevel("game_startup");
	}
}
