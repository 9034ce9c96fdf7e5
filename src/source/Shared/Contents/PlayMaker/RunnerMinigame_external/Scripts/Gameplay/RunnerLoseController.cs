/*
 * Runs the defeat screen. On enable it stops the music, plays the defeat sound, restarts the
 * gameplay track two seconds later and shows the fail text from the controller's stats. Each frame
 * it scrolls the background texture horizontally.
 */
using UnityEngine;

public class RunnerLoseController : MonoBehaviour
{
	public UITexture BackTexture;

	public float ScrollSpeed = 0.5f;

	public UILabel FailText;

	private void OnEnable()
	{
		MusicController.I.Stop();
		SoundController.I.PlayGUISound("defeat", true);
		Utils.StartDelayedCoroutine(this, 2f, delegate
		{
			MusicController.I.PlayGameplayTrack(false);
		});
		FailText.text = RunnerController.I.Stats.FailText;
	}

	private void Update()
	{
		Rect uvRect = BackTexture.uvRect;
		// Dividing by timeScale keeps the scroll at real-time pace when game time is slowed; a
		// timeScale of 0 uses a divisor of 1 instead. The modulo keeps the offset in the 0–1
		// range.
		uvRect.x = (uvRect.x + ScrollSpeed * (Time.deltaTime / ((!(Time.timeScale > 0f)) ? 1f : Time.timeScale))) % 1f;
		BackTexture.uvRect = uvRect;
	}
}
