/*
 * Draws a globe geo point whose look depends on three inputs: State, an event flag and an ordeal
 * flag. A change to any of them rebuilds the visuals through ApplyState. That call shows or hides
 * child objects by whether the location has a base, tints the renderers from a preset, and starts
 * or stops the scale pulse. Update drives the pulse and an optional white-to-green blink from
 * global time. It also raises the event flag once the location's resource mining storage is full.
 */
using UnityEngine;
using System;
using Evolution;
using Evolution.GameModel;
using static Evolution.GameModel.ModelGlobe;
using Evolution.Util;
using Év = Evolution;

public class GeoPointController : GeoPointBase
{
	[System.Serializable]
	public class StateProp
	{
		public Texture2D point;
		public Color color;
	}

	public enum StateE
	{
		Terraformed,
		Clean,
		Available,
		NotAvailable,
		Warning,
		Info,
		End,
	}

	/// <summary>
	/// Seconds per unit of BlinkCurve input.
	/// </summary>
	private const float cAnimBlinkDuration = 0.6f;
	public GeoPoint GeoPoint {get; private set;}
	private StateE _state = StateE.Clean;
	public StateE State {
		get { return _state; }
		set {
			if (_state == value)
				return;
			_state = value;
			ApplyState();
		}
	}

	bool _eventState = false;
	public bool EventState {
		get { return _eventState; }
		set {
			if (_eventState == value)
				return;
			_eventState = value;
			ApplyState();
		}
	}

	bool _ordealState = false;
	public bool OrdealState {
		get { return _ordealState; }
		set {
			if ( _ordealState == value )
				return;
			_ordealState = value;
			ApplyState();
		}
	}

	bool _startAnim = false;

	bool _startBlink = false;

	public Transform Root;

	public Renderer Point;
	public Transform EventChild;
	public Transform NormalChild;
	public Transform BaseChild;
	public Transform OrdealChild;
	public Renderer PointFx;
	public Renderer ColMarker1;
	public Renderer ColMarker2;
	public Renderer ColMarker3;

	public StateProp StateClean;
	public StateProp StateAvailable;
	public StateProp StateNotAvailable;
	public StateProp StateWarning;
	public StateProp StateInfo;

	public AnimationCurve AnimationCurve;
	public AnimationCurve BlinkCurve;

	public float AnimPointScale = 1.2f;
	public float MaxPointScale = 1.5f;
	public float AnimPointDuration = 2f;

	private ModelResMining _resMining;

	/// <summary>
	/// Resting scale of Point, captured in Awake and used when the pulse stops.
	/// </summary>
	Vector3 _pointScale;

	void Awake()
	{
		_pointScale = Point.transform.localScale;
	}

	void OnEnable()
	{
		Point.transform.localPosition = Vector3.zero;
	}

	public void Init(GeoPoint geoPoint, GlobeController globe, Vector2 geoCoord)
	{
		GeoPoint = geoPoint;
		// Clears the event flag while GeoPoint is already set, so any ApplyState this triggers
		// uses the new point.
		EventState = false;
		_resMining = GeoPoint == null ? null : GeoPoint.Location.Builder.GetResMiningModel();
		_startBlink = false;
		// Set directly here; the base Init's ApplyState then calls StartAnim(false), which
		// restores the resting scale.
		_startAnim = false;
		Init(globe, geoCoord);
	}

	void ApplyState(StateProp prop)
	{
		// A Warning state hides the base visuals even when a base exists. The ordeal flag hides
		// both Point and BaseChild in favour of OrdealChild.
		bool base_available = GeoPoint != null && GeoPoint.Location.Builder.GetBase(true) != null && _state != StateE.Warning;

		EventChild.gameObject.SetActive(EventState);
		NormalChild.gameObject.SetActive(!EventState && !base_available);
		BaseChild.gameObject.SetActive(base_available && !_ordealState);
		Point.gameObject.SetActive(!base_available && !_ordealState);
		OrdealChild.gameObject.SetActive(_ordealState);

		if (Point)
			Point.material.mainTexture = prop.point;
		if (PointFx)
			PointFx.material.SetColor("_TintColor", prop.color);
		if (ColMarker1)
			ColMarker1.material.SetColor("_TintColor", prop.color);
		if (ColMarker2)
			ColMarker2.material.SetColor("_TintColor", prop.color);
		if (ColMarker3)
			ColMarker3.material.SetColor("_TintColor", prop.color);
	}

	void Animate(float alpha, Vector3 scale)
	{
		// During the pulse the base scale is Vector3.one rather than the stored resting scale;
		// with AnimPointScale 1.2 the scale runs from 1 to 1.2.
		Point.transform.localScale = Vector3.Lerp(scale, scale * AnimPointScale, alpha);
	}

	void StartAnim(bool value)
	{
		_startAnim = value;
		if (!_startAnim)
			Animate(0f, _pointScale * (_state != StateE.Available ? 1f : MaxPointScale));
	}

	void Update()
	{
		// Global time divided by the duration is the curve input, so every point pulses in phase.
		if (_startAnim)
			Animate(AnimationCurve.Evaluate(Time.time / AnimPointDuration), Vector3.one);

		if (_startBlink)
			BlinkAnim(Time.time / cAnimBlinkDuration);

		// Update only ever sets this flag to true; it is cleared again only by Init.
		if ( null != _resMining && _resMining.ResFullness >= 1f )
			EventState = true;
	}

	protected override void ApplyState()
	{
		switch (State) {
		case StateE.Clean:
		// Clean and Available share the Available preset, and Terraformed uses the Clean preset.
		case StateE.Available: ApplyState(StateAvailable); break;
		case StateE.NotAvailable: ApplyState(StateNotAvailable); break;
		case StateE.Terraformed: ApplyState(StateClean); break;
		case StateE.Warning: ApplyState(StateWarning); break;
		case StateE.Info: ApplyState(StateInfo); break;
		}
		// The pulse follows the event flag, so any state change also starts or stops it.
		StartAnim(_eventState);
	}

	private void BlinkAnim(float alpha)
	{
		if ( Point )
			Point.material.color = Color.Lerp(Color.white, Color.green, BlinkCurve.Evaluate(alpha));
	}

	public void StartBlink(bool value)
	{
		_startBlink = value;
		// Stopping the blink resets Point's colour to white.
		if (!_startBlink)
			BlinkAnim(0f);
	}

	public override GeoPointController GetGeoPoint()
	{
		return this;
	}
}
