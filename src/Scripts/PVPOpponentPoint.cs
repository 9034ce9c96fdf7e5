/*
 * Marks one PVP opponent on the globe. Init stores the opponent and passes the globe and
 * coordinates to the base Init. Setting State applies the matching texture and tint, but only when
 * the value changes. Update pulses the marker scale from AnimScale in every state except
 * NotAvailable, which keeps a fixed scale of one.
 */
using System;
using UnityEngine;
using Evolution.Client;
using Evolution.GameModel;
using static Evolution.GameModel.ModelGlobe;

public class PVPOpponentPoint : GeoPointBase
{
    public enum StateE
    {
        Clean,
        Available,
        NotAvailable,
        Warning,
        End
    };

    [Serializable]
    public class StateProp
    {
        public Texture2D point;
        public Color color;
    }

    private StateE _state;

    public GeoPoint GeoPoint { get; private set; }
    public OpponentPVP Entry { get; private set; }
    public Renderer Point;
    public Renderer PointFx;
    public Renderer ColMarker1;
    public Renderer ColMarker2;
    public StateProp StateClean;
    public StateProp StateAvailable;
    public StateProp StateNotAvailable;
    public StateProp StateWarning;

    public AnimationCurve AnimScale;

    public void Init(OpponentPVP entry, GlobeController globe, Vector2 geoCoord)
    {
        Entry = entry;
        Init(globe, geoCoord);
    }

    void Update()
    {
        if (_state == StateE.NotAvailable)
        {
            Point.transform.localScale = Vector3.one;
        }
        else
        {
            // The curve is sampled at half the game time and mapped into a narrow band: t = 0
            // gives 0.9 and t = 1 gives 1.05; NaN samples leave the scale unchanged.
            var t = AnimScale.Evaluate(Time.time/2f);
            if (!float.IsNaN(t))
            {
                Point.transform.localScale = (Vector3.one*(t*0.15f + 0.9f));
            }
        }
    }

    private void ApplyState(StateProp prop)
    {
        // Each renderer is optional, and a missing one is skipped.
        if(Point) Point.material.mainTexture = prop.point;
        if (PointFx) PointFx.material.SetColor("_TintColor", prop.color);
        if (ColMarker1) ColMarker1.material.SetColor("_TintColor", prop.color);
        if (ColMarker2) ColMarker2.material.SetColor("_TintColor", prop.color);
    }

    protected override void ApplyState()
    {
        // End has no StateProp, so it leaves the visuals as they were.
        switch (_state)
        {
            case StateE.Available:
                ApplyState(StateAvailable);
                break;
            case StateE.NotAvailable:
                ApplyState(StateNotAvailable);
                break;
            case StateE.Clean:
                ApplyState(StateClean);
                break;
            case StateE.Warning:
                ApplyState(StateWarning);
                break;
        }

    }

    /// <summary>
    /// _state starts as Clean, so assigning Clean first does not apply anything; only a change
    /// calls ApplyState.
    /// </summary>
    public StateE State
    {
        get { return _state; }
        set
        {
            if (_state != value)
            {
                _state = value;
                ApplyState();
            }
        }
    }

    /// <summary>
    /// Lets callers of the base type find this marker as an opponent.
    /// </summary>
    public override PVPOpponentPoint GetPVPOpponent()
    {
        return this;
    }
}
