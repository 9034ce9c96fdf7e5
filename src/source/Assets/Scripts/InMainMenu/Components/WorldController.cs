/*
 * Main-menu world root. Awake publishes the instance through I, creates the 3D world and globe
 * from prefabs, adds FX and SWF managers, and precaches a fixed set of SWF files. GlobeVisible,
 * Scene3dEnable, Scene3dLightEnable and SetState push changes onto those created objects. Each
 * frame, Update keeps the 3D location camera aligned with the 2D location map. As the NGUI generic
 * event handler, this object receives all presses and clicks, which it uses to close the resource
 * dropdown or forward world clicks.
 */
using System.Collections;
using UnityEngine;

public class WorldController : MonoBehaviour
{
    private bool _globeVisible;
    private bool _scene3dEnable;
    private bool _scene3dLightEnable;
    private World3dController _world3d;

    public Transform SwfRoot;
    public GameObject GlobePrefab;
    public GameObject World3d;

    public void Awake()
    {
        I = this;
        State = StateE.None;
        _world3d = Utils.MakeGameObj(World3d).GetComponent<World3dController>();
        // Applies whatever the backing fields hold. Setters called before Awake only store the
        // value because _world3d is still null, so the value takes effect here.
        _world3d.Scene3dCamera.enabled = _scene3dEnable;
        _world3d.Scene3dLight.enabled = _scene3dLightEnable;

        FxManager = gameObject.AddComponent<FxManager>();
        FxManager.EnableCache = true;
        // Location3dRoot reads _world3d, so the world must be created before this line.
        FxManager.CacheNode = Location3dRoot;

        SwfManager = gameObject.AddComponent<SwfManager>();
        SwfManager.CacheNode = SwfRoot;

        Globe = Utils.MakeGameObj(GlobePrefab).GetComponent<GlobeController>();
        Globe.Init();

        // The one-argument overload uses the name as both folder and file. For example,
        // "explosive_hunt" becomes _Z/_swf/explosive_hunt/explosive_hunt.swf.
        SwfManager.PrecacheSwf(GetSwfPath("explosive_hunt"), "main");
        SwfManager.PrecacheSwf(GetSwfPath("explosive_boss_hunt"), "main");
        SwfManager.PrecacheSwf(GetSwfPath("explosive_spider"), "main");
        SwfManager.PrecacheSwf(GetSwfPath("explosive_egg"), "main");

        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "battery"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "diamond"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "star"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "laserdisc"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "crystall"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "technology"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "steel"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "medal"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "gemstone"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "ammo_heavygun"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "ammo_machinegun"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("icon_anim", "ammo_shotgun"), "abc");
        SwfManager.PrecacheSwf(GetSwfPath("fonts", "drop_digits"), "SimpleText");
        

        // Makes this object receive copies of every NGUI event, which is how OnPress and OnClick
        // below fire. OnDestroy clears it.
        UICamera.genericEventHandler = gameObject;
    }

	// Use this for initialization
	private void Start ()
	{
        // Done in Start, which runs after every Awake. Scale is reset because setting the parent
        // keeps the world scale.
        transform.parent = GUIController.I.Camera.transform;
        transform.localScale = new Vector3(1f, 1f, 1f);
	}

	private void OnDestroy ()
	{
	    UICamera.genericEventHandler = null;

        FxManager.Unload();
	    I = null;
	}

    public GlobeController Globe { get; private set; }

    public bool GlobeVisible
    {
        get { return _globeVisible; }
        set
        {
            if (_globeVisible != value)
            {
                _globeVisible = value;
                ApplyGlobeState();
            }
        }
    }

    public bool Scene3dEnable
    {
        get { return _scene3dEnable; }
        set
        {
            // An existing DynamicLightProbes is always destroyed. When enabling, a new one is
            // added and given the scene light, so the probes are rebuilt on every enable.
            if (_scene3dEnable == value)
                return;

            _scene3dEnable = value;
            if (_world3d)
            {
                _world3d.Scene3dCamera.enabled = _scene3dEnable;
                var probes = _world3d.Scene3dLight.GetComponent<DynamicLightProbes>();
                if(probes)
                    Destroy(probes);
                if (_scene3dEnable)
                {
                    probes = _world3d.Scene3dLight.gameObject.AddComponent<DynamicLightProbes>();
                    probes.AddLight(_world3d.Scene3dLight);
                }
            }
        }
    }

    public bool Scene3dLightEnable { get { return _scene3dLightEnable;}
        set
        {
            // Unlike Scene3dEnable, this setter has no change check and reapplies even when the
            // value is the same.
            _scene3dLightEnable = value;
            if (_world3d) 
                _world3d.Scene3dLight.enabled = _scene3dLightEnable;
        }
    }

    /// <summary>
    /// These forward to the created world object, so they throw if read before Awake has run.
    /// </summary>
    public Camera Location3dCamera { get { return _world3d.Location3dCamera; } }

    public Transform Location3dRoot { get { return _world3d.Location3dRoot; } }

    public Camera Scene3dCamera { get { return _world3d.Scene3dCamera; } }

    public Transform Scene3dRoot { get { return _world3d.Scene3dRoot; } }

    public enum StateE
    {
        Location,
        Map,
        Globe,
        None,
    }

    public StateE State { get; private set; }

    private string GetSwfPath(string swfFolder, string swfName)
    {
        return Utils.F("_Z/_swf/{0}/{1}.swf", swfFolder, swfName);
    }

    private string GetSwfPath(string swfName)
    {
        return GetSwfPath(swfName, swfName);
    }

    private void ApplyGlobeState()
    {
        if (Globe)
        {
            Globe.gameObject.SetActive(_globeVisible);
        }
    }

    /// <summary>
    /// Re-syncs the globe's active state with GlobeVisible.
    /// </summary>
    private void DoApplyState(StateE prevState)
    {
        ApplyGlobeState();
        if (State == StateE.None)
            return;
    }

    /// <summary>
    /// Waits for the end of the current frame before applying the state.
    /// </summary>
    private IEnumerator ApplyState(StateE prevState)
    {
        yield return new WaitForEndOfFrame();
        DoApplyState(prevState);
    }

	// Update is called once per frame
	private void Update () 
    {
        // Location3dCamera reads _world3d. Unity's != also treats a destroyed camera as null.
        if (Location3dCamera != null)
        {
            // The map position is divided by UICamera.Scale. The camera then moves to the negated
            // x,y with z set to 0 by the Vector2 conversion. For example, a scaled map position of
            // (2,1) puts the camera at (-2,-1,0).
            var location2dPos = (Vector2) (LocationMapController.I.transform.position/UICamera.Scale);
            var location3dPos = (Vector2) Location3dCamera.transform.position;

            var distance = (location2dPos - location3dPos).magnitude;

            // Below 0.001, the position and camera enabling are left as they are.
            if (distance > 1e-3f) // 0.001 is a "magic" constant
            {
                Location3dCamera.transform.position = -location2dPos;
                Location3dCamera.enabled = GUIController.I.CurrentGUI == GUIType.Location;
            }
        }
	}

    private void OnPress(bool isDown)
    {
        if (isDown && TopPanelController.I)
        {
            // A press with no current touch object, or on an object outside the top panel,
            // collapses the resource dropdown.
            if (UICamera.currentTouch == null || UICamera.currentTouch.current == null || !UICamera.currentTouch.current.transform.IsChildOf(TopPanelController.I.transform))
            {
                TopPanelController.I.ResourceDropDown.OpenList(false, false);
            }
        }
    }

    private void OnClick()
    {
        if (State == StateE.Location)
        {
            // World clicks reach the location map only in the Location state.
            LocationMapController.I.OnWorldClick();
        }
    }

    public Vector3 LocalToWorld(Vector3 coord)
    {
        // Gives a point in the map's local space as an offset from the map's world position,
        // divided by UICamera.Scale.
        return (LocationMapController.I.transform.localToWorldMatrix.MultiplyPoint(coord) - LocationMapController.I.transform.position)/UICamera.Scale;
    }

    public FxManager FxManager { get; private set; }

    public SwfManager SwfManager { get; private set; }

    /// <summary>
    /// Requests for the current state are ignored. State changes at once even when applying is
    /// deferred, so code reading it sees the new value before ApplyState runs.
    /// </summary>
    public void SetState(StateE value, bool endFrameSwitch)
    {
        if (State == value)
            return;

        var prevState = State;
        State = value;

        if (endFrameSwitch)
            StartCoroutine(ApplyState(prevState));
        else
            DoApplyState(prevState);

    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static WorldController I { get; private set; }
}
