/*
 * Draws a building on the location map as a SWF clip and keeps it in step with its model. Init
 * stores the owner and model, then calls Invalidate. Invalidate chooses and places the clip
 * through UpdateSwf and refreshes turret direction and shot effects. While the component is
 * enabled, building, Zrk and airport events from the main command stream run Invalidate again. For
 * turrets, Update turns the clip toward the current target, switches the firing animation on
 * target changes, and drives the damage effect and shot sounds. Holo clips fade in and out through
 * the Transparency curve.
 */
using System;
using Assets.Plugins.Evolution.Util;
using static Assets.Plugins.TiledLocation.MaskSpaceModel;
using Evolution.Protocols.Locations;
using Evolution.GameModel;
using UnityEngine;
using Yarx;
using Color=UnityEngine.Color;
using pumpkin.display;
using pumpkin.swf;

public class BuildingFx : MonoBehaviour
{
	internal ModelBuilding Model { get; private set; }

	private bool _startAnim;
	private bool _startShot;

	public AnimationCurve Transparency;
	private MovieClipBehaviour _clip;
    public UISprite CrossHair;
	private BoxCollider _collider;
	public Transform SwfRoot;
    public LocationMapController Owner { get; private set; }

	//shot effect
	private const string FxBotDmg = "Effects/UI/dmg_base_attack1";

	/// <summary>
	/// The turret clip holds 24 direction frames; the offset turns the raw angle into the clip's
	/// frame order.
	/// </summary>
	private const int cTurelNumFrames = 24;
	private const int cTurelFrameOffset = 21;

    private GameObject _dmgFx;
	private AudioSource _audioSource;
    private float _shotSoundTime = -1f;

    private Yarx.CompositeDisposable _subscriptions;

    #region Class Methods

    void Awake()
    {
        _collider = GetComponent<BoxCollider>();
    }

	internal void Init(LocationMapController owner, ModelBuilding model)
	{
		Owner = owner;
		Model = model;
		Invalidate();
	}

	void OnDestroy()
    {
        // The clip and effect are handed back to the world managers only while WorldController.I
        // still exists.
        if (WorldController.I != null)
        {
			if (_clip != null)
			{
				WorldController.I.SwfManager.RemoveSwf(_clip);
				
			}

			if (_dmgFx != null)
			{
				WorldController.I.FxManager.KillFx(_dmgFx,true);
			}
        }
    }

    void OnEnable()
    {
        // A new set is made on every enable and disposed on disable, so a disabled building
        // ignores events.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationZrkEvent>(OnLocationZrkEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelBuildingAirportEvent>(OnModelBuildingAirportEvent));
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

	private void SetSwf(string swfName)
	{
		// Leaves the clip alone when the same SWF is already shown, so repeated Invalidate calls
		// don't rebuild it.
		if (_clip != null && _clip.swf == swfName)
		{
			return;
		}

		if (_clip)
		{
			WorldController.I.SwfManager.RemoveSwf(_clip);
		}
		
		_clip = WorldController.I.SwfManager.NewSwf(swfName,"main",null,SwfRoot);
		if (_clip)
		{
			// Sets the click area to 70% of the clip's width and height.
			_collider.size = new Vector3(_clip.movieClip.width *0.7f, _clip.movieClip.height *0.7f,1);
		}
	}

	private void AttachClip(string swfName, string subClipName, string attachPoint)
	{
		if (_clip == null)
			return;

		if (subClipName != string.Empty && attachPoint != string.Empty)
		{
		    var attachToObj = _clip.movieClip.getChildByName<DisplayObjectContainer>(attachPoint);
			if (attachToObj != null)
			{
				var clip = WorldController.I.SwfManager.NewMovie(swfName, subClipName,null,attachToObj);
				clip.name = subClipName;

				// Clears the attach point first, so a later Invalidate replaces the attached clip
				// instead of stacking another one.
				attachToObj.removeAllChildren();
				attachToObj.addChild(clip);
			}
		}
	}

	private void UpdateSwf()
	{
		string swf = Model.Swf;

		string attachClipName = string.Empty;
		bool holo = false;
		string defaultAttachPoint = string.Empty;

		// A building with no level shows its holo SWF when one is set; otherwise it keeps
		// Model.Swf.
		if (Model.IsNone && Model.CurrentLevel == null)
		{
			string swfHolo = Model.SwfHolo;
			if (swfHolo != null)
			{
				holo = true;
				swf = swfHolo;
			}
			
		}
		else if (Model.IsFirstLevelBuild)
		{
			// Any type under first-level construction shows the construction yard.
			swf = "construction_yard/construction_yard.swf";
		}
		else
		{
			switch (Model.BuildingType)
			{
			case BuildingType.Airport:
				{
					var airport = Model as ModelBuildingAirport;
				var heli = airport.CurrentHelicopter;
					if (heli != null)
					{
						swf = heli.Data.Flash;
					}
				}
				break;

			case BuildingType.Zrk:
				{
					var zrk = Model as ModelBuildingZrk;

					defaultAttachPoint = "rocket_attach_point";
					// Zrk shows a real or holo rocket at its attach point, depending on whether it
					// holds a missile.
					attachClipName = (zrk.State == ModelBuildingZrk.StateE.WithMissle) ? "rocket" : "rocket_holo"; 
				}
				break;
			}
		}

		SetSwf( "_Z/_swf/" + swf);

		if (attachClipName != string.Empty && defaultAttachPoint != string.Empty)
		{
			AttachClip( "_Z/_swf/" + swf,attachClipName,defaultAttachPoint);
		}

        Vector2 viewPos = Location.TileToViewport(Model.ZoneCoord);

		// The optional "icon" child moves the pivot: its x is subtracted and its y is added.
		var swfPivot = _clip.movieClip.getChildByName("icon");
		if (swfPivot != null)
        {
			viewPos += new Vector2(-swfPivot.x,swfPivot.y);
        }

		transform.localPosition = MathUtil.RoundToInt(new Vector3(viewPos.x, viewPos.y, -1));

		StartAnim(holo);
	}

	private void ApplyShotAnim()
	{
		var shoter = _clip.movieClip.getChildByName<MovieClip>("content");
		if (shoter != null)
		{
			if (_startShot)
			{
                shoter.gotoAndPlay(1);
			}
			else
			{
                shoter.gotoAndStop(1);
			}
		}
	}

	private void ApplyDirection()
	{
		if (Model != null && Model.BuildingType == BuildingType.Turel && _clip)
		{
			var turel = Model as ModelBuildingTurel;
			var dir = turel.Direction;
			float dotP = Vector2.Dot(dir, new Vector2(1,0));
			// acos gives 0..π, and the y<0 branch mirrors that to a full 0..2π turn.
			float ang =  Mathf.Acos(dotP);
			if (dir.y < 0)
			{
				ang = Mathf.PI * 2 - ang;
			}

			// Maps the angle to frames 1..24. Example: an angle of 0 gives round(21) % 24 + 1 =
			// 22, so frame 3. π gives 33 % 24 + 1 = 10, so frame 15.
			int frameIndex = 25 - (Mathf.RoundToInt( ang / (Mathf.PI * 2)* cTurelNumFrames + cTurelFrameOffset) % (cTurelNumFrames) + 1);

			int frNum = _clip.movieClip.currentFrame;
			if (frNum != frameIndex)
			{
			    _clip.movieClip.gotoAndStop(frameIndex);
				// Runs after each frame change so the content child's play or stop state matches
				// _startShot.
				ApplyShotAnim();
            }
			
		}
	}

	private void ApplyShotFx(bool immediatly)
	{
	    AssaultUnit target = null;
		bool isTurel = Model != null && Model.BuildingType == BuildingType.Turel && _clip;

        var turel = isTurel ? (Model as ModelBuildingTurel) : null;

		if (isTurel)
		{
			target = Owner.GetAssaultUnit(turel.Target);
		}

		// Creates the damage effect when a target appears and kills it once the target is gone.
		if (target != null && _dmgFx == null)
        {
			_dmgFx = WorldController.I.FxManager.NewFx(FxBotDmg, new FxParams(0, false, false), null);
        }
		else if (target == null && _dmgFx != null)
        {
			WorldController.I.FxManager.KillFx(_dmgFx, immediatly);
			_dmgFx = null;
        }

		if (_dmgFx != null && target != null)
		{
			Vector3 pos = WorldController.I.LocalToWorld(target.transform.localPosition);
            _dmgFx.transform.position = pos;
        }

		if (isTurel && _audioSource == null)
		{
			_audioSource = gameObject.AddComponent<AudioSource>();
		}
		else if (!isTurel && _audioSource != null)
		{
			Destroy(_audioSource);
			_audioSource = null;
		}

		if (_audioSource)
		{

            if (target)
			{
				// The value -1 means idle; 0 makes the first countdown fire at once.
				if (_shotSoundTime == -1)
				{
					_shotSoundTime = 0;
				}

				if (turel.SoundShot.Length > 0)
				{
                    // Plays when forced, or once the countdown passes zero. The next sound then
                    // waits the clip's length, or 1 s when no clip came back.
                    if (immediatly ||  ((_shotSoundTime >=0) && ((_shotSoundTime -= Time.deltaTime) <= 0)))
                    {
                        string sound = turel.SoundShot[UnityEngine.Random.Range(0, turel.SoundShot.Length)];


                        _shotSoundTime =  0;

                        var clip = SoundController.I.PlayGUISound(_audioSource, sound, false);

                        _shotSoundTime = clip == null ? 1 : clip.length;
                    }
				}
			}
			else
			{
			    // Losing the target resets the timer and stops playback.
			    _shotSoundTime = -1;
				_audioSource.Stop();
			}
		}
	}

	private void Invalidate()
	{
		UpdateSwf();
        CrossHair.enabled = false;

        switch (Model.BuildingType)
		{
		case BuildingType.Turel:
			if (_clip && !Model.IsFirstLevelBuild && !Model.IsNone)
			{
			    _clip.movieClip.stopAll();
			}

			// Resets firing so Update's next comparison restarts the shot animation if a target
			// exists.
			_startShot = false;

            CrossHair.enabled = true;
			break;
		}

		ApplyDirection();
		ApplyShotFx(true);
	}
	
	void Update()
    {
		if (_startAnim && Transparency != null)
		{
			// Samples the fade curve at one twentieth of game time.
			Animate(Transparency.Evaluate(Time.time / 20f));
		}

		if (Model != null && Model.BuildingType == BuildingType.Turel && _clip)
		{
			var turel = Model as ModelBuildingTurel;
			if (turel.Target != null)
			{
				ApplyDirection();
			}

			// Acts only when a target appears or disappears, so gotoAndPlay isn't retriggered
			// every frame.
			if (_startShot != ( turel.Target != null) )
			{
			    _startShot = (turel.Target != null);
			    ApplyShotAnim();
			}

			ApplyShotFx(false);
		}
	}

    private void OnBuildingClick(GameObject gameObj)
    {
        if (!LocationMapController.I.TestLastHitPoint())
            return;

		LocationMapController.ShowBuildingScreen(Model, gameObject);
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        if (msg.Building != Model)
            return;

        Invalidate();
    }

    private void OnLocationZrkEvent(LocationZrkEvent msg)
    {
        if (msg.Building != Model)
            return;

        Invalidate();
    }

    private void OnModelBuildingAirportEvent(ModelBuildingAirportEvent msg)
    {
        // Airport events aren't matched to this model, so each one refreshes every airport
        // building.
        if (Model.BuildingType != BuildingType.Airport)
            return;

        Invalidate();
    }

    private void Animate(float alpha)
	{
		if (_clip && _clip.movieClip != null)
		{
			_clip.movieClip.alpha = alpha;
        }
    }

    private void StartAnim(bool value)
	{
		if (_startAnim != value)
		{
		    _startAnim = value;
			// Turning the fade off sets alpha back to 1, so a clip leaving holo state isn't left
			// part-transparent.
			if (!_startAnim)
				Animate(1);
		}
	}

    #endregion
}
