/*
 * Animates a crosshair built from TargetPart pieces that spread outward along their directions
 * when a shot is made and then close back in. OnShoot switches each part to its inactive sprite
 * and restarts two phases. Update first runs a 0.01 s pick phase that blends the spread from the
 * previous aim amount to the new one. UpdateMainTimer then shrinks the spread to zero over the
 * rest of timeout * aimAmount, and at the end it restores the active sprites and re-centres the
 * parts. Bot-sniper crosshairs also fade in along a curve.
 */
using System;
using UnityEngine;

public class TargetController : MonoBehaviour
{
	public TargetPart[] Parts;
	public bool IsBotSniper;
	public AnimationCurve BotSniperAnim1;
	public AnimationCurve BotSniperAnim2;
	public AnimationCurve BotSniperAlphaAnim;

	/// <summary>
	/// A part's offset is its direction times this value times the aim amount.
	/// </summary>
	float _amplitudePixels = 100.0f;
	float _duration;
	float _pickDuration;
	float _timer;
	float _pickTimer;
	bool _isAnimated;
	float _currentAimAmount;
	float _prevAimAmount;
	float _sniperTimer;

	void Start()
	{
		foreach (var part in Parts)
		{
			part.Sprite.spriteName = part.ActiveSpriteName;
			part.Direction.Normalize();
		}
	}

	void Update()
	{
		// A zero pick duration or main duration, as before the first shot, leaves the crosshair
		// untouched.
		if (_isAnimated && _pickDuration > 0 && _duration > 0)
		{
			if (IsBotSniper)
			{
				if (_sniperTimer <= Utils.GetDuration(BotSniperAlphaAnim))
				{
					float alpha = BotSniperAlphaAnim.Evaluate(_sniperTimer);
					foreach (var part in Parts)
					{
						part.GetComponent<UISprite>().alpha = alpha;
					}
				}
				_sniperTimer += Time.deltaTime;
			}

			if (_pickTimer <= _pickDuration)
			{
				float progress = _pickTimer / _pickDuration;
				float amount = Mathf.Lerp(_prevAimAmount, _currentAimAmount, progress);
				foreach (var part in Parts)
					part.transform.localPosition = part.Direction * _amplitudePixels * amount;
				_pickTimer += Time.deltaTime;
				if (_pickTimer > _pickDuration)
				{
					foreach (var part in Parts)
						part.transform.localPosition = part.Direction * _amplitudePixels;
				}
			}
			else
			{
				UpdateMainTimer();
			}
		}
	}

	void UpdateMainTimer()
	{
		// Past the end, each part returns to the centre with its active sprite, and animation
		// stops until the next OnShoot.
		if (_timer > _duration)
		{
			foreach (var part in Parts)
			{
				part.Sprite.spriteName = part.ActiveSpriteName;
				part.transform.localPosition = Vector3.zero;
			}
			_isAnimated = false;
		}
		else if (_duration > 0)
		{
			// With timeout 1 and aim 0.5, the total is 0.5 s and the main phase lasts 0.49 s, so
			// halfway through, the spread is 0.25 * 100 pixels.
			float progress = _timer / _duration;
			float amount = Mathf.Lerp(_currentAimAmount, 0, progress);
			foreach (var part in Parts)
				part.transform.localPosition = part.Direction * _amplitudePixels * amount;
			_timer += Time.deltaTime;
		}
	}

	internal void OnShoot(float timeout)
	{
		OnShoot(1.0f, timeout);
	}

	internal void OnShoot(float aimAmount, float timeout)
	{
		// A zero aim is ignored, so the previous aim amount and animation stay as they are.
		if (aimAmount == 0.0f)
			return;

		_prevAimAmount = _currentAimAmount;
		_currentAimAmount = aimAmount;

		float testDuration = timeout * _currentAimAmount; //counted in seconds
		_pickDuration = 0.01f;
		_duration = testDuration - _pickDuration;
		_timer = 0;
		_pickTimer = 0;
		_isAnimated = true;

		foreach (var part in Parts)
		{
			part.Sprite.spriteName = part.InactiveSpriteName;
		}

		_sniperTimer = 0;
	}
}
