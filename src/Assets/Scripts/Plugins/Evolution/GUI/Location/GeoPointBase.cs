/*
 * Base for clickable points on the globe. It stores the owning globe and the point's geographic
 * coordinate. Changes to selection trigger the subclass's ApplyState. The Get* methods return null
 * here; a subclass overrides the one that matches its type to return itself, and each Is* property
 * tests that result for null.
 */
using UnityEngine;
using Evolution;
using Evolution.GameModel;
using static Evolution.GameModel.ModelGlobe;
using Evolution.Util;
using Év = Evolution;

public abstract class GeoPointBase : MonoBehaviour
{
	bool _selected = false;

	public GlobeController Globe {get; private set;}
	public Vector2 GeoCoord {get; private set;}

	/// <summary>
	/// Subclasses call this after setting their own data, because it ends by applying state.
	/// </summary>
	protected void Init(GlobeController globe, Vector2 geoCoord)
	{
		Globe = globe;
		GeoCoord = geoCoord;
		ApplyState();
	}

	public bool Selected {
		get { return _selected; }
		set {
			// Unchanged values are ignored, so ApplyState runs only on a real change.
			if (_selected == value)
				return;
			_selected = value;
			ApplyState();
		}
	}

	protected virtual void ApplyState()
	{
	}

	public virtual GeoPointController GetGeoPoint()
	{
		return null;
	}

	public bool IsGeoPoint {
		get { return GetGeoPoint() != null; }
	}

	public virtual PVPPointController GetPVPPoint()
	{
		return null;
	}

	public bool IsPVPPoint {
		get { return GetPVPPoint() != null; }
	}

	public virtual PVPPointController GetForceOutPVPPoint()
	{
		return null;
	}

	public bool IsForceOutPVPPoint {
		get { return ( GetForceOutPVPPoint() != null ); }
	}

	public virtual PVPOpponentPoint GetPVPOpponent()
	{
		return null;
	}

	public bool IsPVPOpponent {
		get { return GetPVPOpponent() != null; }
	}

	public virtual GeoInstancePoint GetGeoInstance()
	{
		return null;
	}

	public bool IsGeoInstance {
		get { return GetGeoInstance() != null; }
	}
}
