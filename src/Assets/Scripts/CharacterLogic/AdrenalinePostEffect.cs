/*
 * Applies a full-screen shader effect that strengthens as game time slows. The camera is switched
 * on only for the near-distance bot camera state broadcast on the main command stream.
 */
using System;
using UnityEngine;
using Yarx;

public class AdrenalinePostEffect : ImageEffectBase
{
	CompositeDisposable _subscriptions;
	public float EffectAmount;
	public Color CharacterColor = Color.red;

	public byte AlphaFlag = 2; // Флаг к тому, что это за объект заслонил солнце, персонаж, или препятствие

	private void Start()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<CameraStateChanged>(OnCameraStateChanged));
	}

	void OnDestroy()
	{
		_subscriptions.Dispose();
	}

	private void OnCameraStateChanged( CameraStateChanged obj )
	{
		camera.enabled = obj.State == CameraStateChanged.CameraState.BotOnNearDistance;
	}

	private void OnRenderImage(RenderTexture source, RenderTexture dest)
	{
		// Normal speed (timeScale 1) gives 0 and timeScale 0.25 gives 0.75; clamping stops
		// timeScale above 1 from going negative.
		EffectAmount = 1f - Time.timeScale;
		EffectAmount = Mathf.Clamp01(EffectAmount);

		material.SetFloat("_EffectAmount", EffectAmount);
		material.SetColor( "_ColorCharacter", CharacterColor );
		// The byte is scaled into the shader's 0..1 range, so 2 gives about 0.0078.
		material.SetFloat( "_AlphaFlag", AlphaFlag/255f );
	
		Graphics.Blit(source, dest, material);

	}
}
