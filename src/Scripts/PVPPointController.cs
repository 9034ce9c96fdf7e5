/*
 * Marks a PVP point on the globe that shows either its normal child or its offline child. The flag
 * passed to Init decides whether the base lookups return it as a regular point or as a force out
 * point.
 */
using UnityEngine;
using static Evolution.GameModel.ModelGlobe;

public class PVPPointController : GeoPointBase
{
    public enum StateE
    {
        Normal,
        Offline
    };

    /// <summary>
    /// A public field, so setting it directly skips ApplyState; the State setter applies only on
    /// change.
    /// </summary>
    public StateE _state;

    public Transform NormalChild;
    public Transform OfflineChild;

    private bool _isForceOutPVP;

    public void Init(GlobeController globe, Vector2 geoCoord, bool isForceOutPVP)
    {
        _isForceOutPVP = isForceOutPVP;
        
        Init(globe, geoCoord);
    }

    protected override void ApplyState()
    {
        NormalChild.gameObject.SetActive(_state == StateE.Normal);
        OfflineChild.gameObject.SetActive(_state == StateE.Offline);
    }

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
    /// For any flag value exactly one of these two getters returns this, and the other returns
    /// null.
    /// </summary>
    public override PVPPointController GetPVPPoint()
    {
        return _isForceOutPVP ? null : this;
    }

    public override PVPPointController GetForceOutPVPPoint()
    {
        return _isForceOutPVP ? this : null;
    }
}
