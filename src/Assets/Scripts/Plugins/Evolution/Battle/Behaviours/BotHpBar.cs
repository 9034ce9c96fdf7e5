/*
 * Draws a screen-space health bar above a bot. Awake caches every child widget's starting alpha
 * and sets the bar height according to whether the health-numbers bonus is active. SetHealth sets
 * the foreground width, tint and HP label, and hides the bar above a health threshold unless the
 * bot is targeted. SetInTarget sets the shared _isInTarget and _isVisible flags and the dimming.
 * LateUpdate keeps the bar over the Pivot every frame.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Util;
using UnityEngine;

public class BotHpBar : MonoBehaviour, IHealthBar
{
	public UISlicedSprite Bg;
	public UISlicedSprite Fg;
	public Transform Pivot;
	public UISprite RankIcon;
	public UILabel Health;
	/// <summary>
	/// Paired by index with Weights; InitColors reads Colors[i] for each Weights entry, so Colors
	/// needs at least as many entries.
	/// </summary>
	public Color[] Colors;
	public float[] Weights;
	
	private UIWidget[] _widgets;
	private bool _isInTarget;
	private readonly List<Tuple<float, Color>> _keyframes = new List<Tuple<float, Color>>();
	private bool _isVisible = true;
	/// <summary>
	/// Holds each widget's alpha as set in the prefab, so SetAlpha scales from it and repeated
	/// calls don't compound.
	/// </summary>
	private Dictionary<UIWidget, float> _startAlpha = new Dictionary<UIWidget, float>();
	
	private void Awake()
	{
		_widgets = gameObject.GetComponentsInChildren<UIWidget>();
		for (int i = 0; i < _widgets.Length; i++)
		{
			_startAlpha.Add(_widgets[i], _widgets[i].alpha);
		}
		
		// With the bonus on, the bars are taller (foreground 16 at y -12, background 24) to fit
		// the HP label. Otherwise they are 10 at y -9 and 18.
		if (ModelGame.I.Baffs.IsBonusShowHealthNumbersInFightActive)
		{
			Vector3 pos = Fg.transform.localPosition;
			Vector3 scale = Fg.transform.localScale;

			Fg.transform.localPosition = new Vector3(pos.x, -12, pos.z);
			Fg.transform.localScale = new Vector3(scale.x, 16f, scale.z);

			scale = Bg.transform.localScale;
			Bg.transform.localScale = new Vector3(scale.x, 24f, scale.z);
			
			if (Health != null)
			{
				Health.gameObject.SetActive(true);
			}
		}
		else
		{
			Vector3 pos = Fg.transform.localPosition;
			Vector3 scale = Fg.transform.localScale;

			Fg.transform.localPosition = new Vector3(pos.x, -9f, pos.z);
			Fg.transform.localScale = new Vector3(scale.x, 10f, scale.z);

			scale = Bg.transform.localScale;
			Bg.transform.localScale = new Vector3(scale.x, 18f, scale.z);
			if (Health != null)
			{
				Health.gameObject.SetActive(false);
			}
		}
	}

	public void SetHealth(float health01, int realHp, float threshold)
	{
		// Above the threshold the bar shows only while targeted; at or below it, the bar always
		// shows.
		bool isVisible = health01 <= threshold;
		if (_isVisible != isVisible)
		{
			_isVisible = isVisible;
			if (!_isVisible)
			{
				Bg.gameObject.SetActive(_isInTarget);
				Fg.gameObject.SetActive(_isInTarget);
				if (Health != null && ModelGame.I.Baffs.IsBonusShowHealthNumbersInFightActive)
				{
					Health.gameObject.SetActive(_isInTarget);
				}
			}
			else
			{
				Bg.gameObject.SetActive(_isVisible);
				Fg.gameObject.SetActive(_isVisible);
				if (Health != null && ModelGame.I.Baffs.IsBonusShowHealthNumbersInFightActive)
				{
					Health.gameObject.SetActive(_isVisible);
				}
			}
		}
		
		Vector3 currScale = Fg.transform.localScale;
		// The 7 units keep the fill inside the background: a background width of 107 at health01
		// 0.5 gives 50.
		currScale.x = (Bg.transform.localScale.x - 7) * health01;
		Fg.transform.localScale = currScale;
		
		// Keyframes are built on first use.
		if (_keyframes.Count == 0 && Colors.Length > 0)
			InitColors();

		// Walks the weight-sorted keyframes against health01 to pick prev and next. Color.Lerp
		// clamps the resulting fraction to 0..1.
		Tuple<float, Color> prev = _keyframes[0];
		Tuple<float, Color> next = _keyframes[0];
		foreach (Tuple<float, Color> kf in _keyframes)
		{
			if (health01 >= kf.Item1)
			{
				prev = next;
				next = kf;
			}
			else
			{
				next = kf;
				break;
			}
		}

		float prevWeight = prev.Item1;
		float nextWeight = next.Item1;
		Fg.color = Color.Lerp(prev.Item2, next.Item2, (health01 - prevWeight)/(nextWeight - prevWeight));
		
		if (Health != null)
		{
			Health.text = realHp.ToString();
		}
	}
	
	public void SetHealth(float health01, int realHp)
	{
		// The server setting is a percentage: 30 becomes a threshold of 0.3.
		SetHealth(health01, realHp, ModelGame.I.ServerData.SettingsBattle.BotHpBarTreshold / 100f);
	}
	
	public void SetAlpha(float alpha)
	{
		// Relies on Awake having filled _widgets and _startAlpha.
		foreach(UIWidget widget in _widgets)
			widget.alpha = _startAlpha[widget] * alpha;
	}
	
	public void SetInTarget(bool isInTarget)
	{
		_isInTarget = isInTarget;
		// Targeted bars are at full alpha; the others are dimmed to 60% of their starting alpha.
		SetAlpha(_isInTarget ? 1f : 0.6f);
		if (_isInTarget)
		{
			Bg.gameObject.SetActive(true);
			Fg.gameObject.SetActive(true);
			if (Health != null && ModelGame.I.Baffs.IsBonusShowHealthNumbersInFightActive)
			{
				Health.gameObject.SetActive(true);
			}
		}
		else
		{
			Bg.gameObject.SetActive(_isVisible);
			Fg.gameObject.SetActive(_isVisible);
			if (Health != null && ModelGame.I.Baffs.IsBonusShowHealthNumbersInFightActive)
			{
				Health.gameObject.SetActive(_isVisible);
			}
		}

	}

	private void LateUpdate()
	{
		if (Pivot)
		{
			// Converts the Pivot's position to viewport coordinates on the game camera, then back
			// to world space on the UI camera. The result is flattened to z 0 and rounded to whole
			// local units.
			Vector3 pos = CameraController.I.SingleCamera.WorldToViewportPointEx(Pivot.position);
			pos = GUIController.I.UICamera.ViewportToWorldPoint(pos);
			pos.z = 0;
			transform.position = pos;
			Vector3 localPos = transform.localPosition;
			localPos.z = 0;
			transform.localPosition = MathUtil.RoundToInt(localPos);
		}
	}

	private int SortByWeight(Tuple<float, Color> x, Tuple<float, Color> y)
	{
		float diff = x.Item1 - y.Item1;
		// Orders keyframes by ascending weight.
		return diff > 0
			? 1 : diff == 0 
				? 0
				: -1;
	}

	private void InitColors()
	{
		for (int i = 0; i < Weights.Length; i++)
		{
			_keyframes.Add(new Tuple<float, Color>(Weights[i], Colors[i]));
		}
		_keyframes.Sort(SortByWeight);
	}
}
