/*
 * Runs the runner's top-right HUD: the boss health bar, sized from the screen width, and the pause
 * button with its overlay. Clicks on the pause button toggle pause and set Time.timeScale. Pause
 * commands only update the visuals. ForcePause pauses unless the win or lose screen is up.
 */
using Assets.Plugins.Evolution.Protocols.Battle;
using UnityEngine;

public class RunnerTopRightController : MonoBehaviour
{
	private bool _isPause;

	public static RunnerTopRightController I { get; private set; }

	public Transform LeftRoot;

	public Transform BossHealtbarRoot;

	public UISlicedSprite BossHpBg;

	public UISlicedSprite BossHpFg;

	public GameObject PauseRoot;

	public UISprite ButtonPauseSprite;

	private void Start()
	{
		I = this;
		PauseRoot.SetActive(false);
		// Places the left group one screen width to the left.
		LeftRoot.transform.localPosition = new Vector3((float)(-UICamera.ScreenWidth2D), 0f, 20f);
		// The bar background spans the screen width minus 206 units.
		float x = (float)UICamera.ScreenWidth2D - 206f;
		BossHpBg.transform.localScale = new Vector3(x, BossHpBg.transform.localScale.y, 0f);
	}

	private void OnDestroy()
	{
		I = null;
	}

	/// <summary>
	/// Changes only the sprite and overlay; it does not touch _isPause or Time.timeScale.
	/// </summary>
	private void OnPauseCommand(PauseCommand obj)
	{
		if (obj.PauseOn)
		{
			ButtonPauseSprite.spriteName = "button_play";
			PauseRoot.SetActive(true);
		}
		else
		{
			ButtonPauseSprite.spriteName = "button_pause";
			PauseRoot.SetActive(false);
		}
	}

	public void SetEnemyHealth(float enemyHealth, float enemyMaxHealth)
	{
		float num = enemyHealth / enemyMaxHealth;
		num = Mathf.Clamp01(num);
		// The foreground fills the background width minus an 8-unit inset. For a background of 800
		// at half health the width is 396.
		BossHpFg.transform.localScale = new Vector3((BossHpBg.transform.localScale.x - 8f) * num, BossHpFg.transform.localScale.y, 0f);
	}

	/// <summary>
	/// Any click re-applies the current pause state, but only a ButtonPause click toggles it.
	/// </summary>
	private void ClickHandler(GameObject button)
	{
		switch (button.name)
		{
		case "ButtonPause":
			_isPause = !_isPause;
			break;
		}
		if (_isPause)
		{
			ButtonPauseSprite.spriteName = "button_play";
			PauseRoot.SetActive(true);
			Time.timeScale = 0f;
		}
		else
		{
			ButtonPauseSprite.spriteName = "button_pause";
			PauseRoot.SetActive(false);
			Time.timeScale = 1f;
		}
	}

	internal void ForcePause()
	{
		if (GUIController.I.CurrentGUI != GUIType.RunnerLose && GUIController.I.CurrentGUI != GUIType.RunnerWin)
		{
			_isPause = true;
			ButtonPauseSprite.spriteName = "button_play";
			PauseRoot.SetActive(true);
			Time.timeScale = 0f;
		}
	}
}
