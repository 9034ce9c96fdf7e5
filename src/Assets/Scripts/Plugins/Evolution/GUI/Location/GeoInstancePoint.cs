/*
 * Draws one instance marker on the globe. Its state picks a texture and tint from inspector-set
 * presets. While Available, the marker pulses in size.
 */
using UnityEngine;
using System;
using Evolution;
using Evolution.GameModel;
using static Evolution.GameModel.ModelGlobe;
using Evolution.Util;
using Év = Evolution;

public class GeoInstancePoint : GeoPointBase
{
	[System.Serializable]
	public class StateProp
	{
		public Texture2D point;
		public Color color;
	}

	public enum StateE
	{
		Available,
		NotAvailable,
		Clean,
		End,
	}

	/// <summary>
	/// The setter reapplies visuals only when the value changes; End has no case in ApplyState, so
	/// setting it keeps the previous look.
	/// </summary>
	private StateE _state = StateE.Available;

	public GeoInstance Entry {get; private set;}

	public StateE State {
		get { return _state; }
		set {
			if (_state == value)
				return;
			_state = value;
			ApplyState();
		}
	}

	public Renderer Point;
	public Renderer PointFx;
	public Renderer ColMarker1;
	public Renderer ColMarker2;
	public Renderer ColMarker3;

	public StateProp StateClean;
	public StateProp StateAvailable;
	public StateProp StateNotAvailable;

	public AnimationCurve AnimScale;

	public void Init(GeoInstance entry, GlobeController globe, Vector2 geoCoord)
	{
		Entry = entry;
		// The base Init calls ApplyState, so the current state is drawn as soon as the point is
		// placed.
		Init(globe, geoCoord);
	}

	void Update()
	{
		if (State == StateE.Available) {
			// With the curve at 0 the scale is 0.9; at 1 it is 1.05. A NaN sample leaves the
			// previous scale in place.
			float scale = AnimScale.Evaluate(Time.time / 2f);
			if (!float.IsNaN(scale))
			Point.transform.localScale = Vector3.one * (scale * 0.15f + 0.9f);
		} else
			Point.transform.localScale = Vector3.one;
	}

	void ApplyState(StateProp prop)
	{
		// Each renderer is optional; unassigned ones are skipped. Tints go through the shader's
		// _TintColor property.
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

	protected override void ApplyState()
	{
		switch (State) {
		case StateE.Available: ApplyState(StateAvailable); break;
		case StateE.NotAvailable: ApplyState(StateNotAvailable); break;
		case StateE.Clean: ApplyState(StateClean); break;
		}
	}

	public override GeoInstancePoint GetGeoInstance()
	{
		return this;
	}
}
