/*
 * Shows one location actor as one or more animated SWF figures, with a crosshair and frame overlay
 * whose sprites, label and visibility follow StateE and a set of flags. Init stores the Desc and
 * splits its SwfPath into figure names. CreateModel then builds or reuses a BotModel with one
 * HuntObjectGraphics per name, either from Init once Start has run or from Start if Init came
 * first. Select, SetDead, SetEnabled, SetAlwaysSelected and the State setter call Refresh when
 * their value changes, and Refresh recomputes overlay visibility and calls ApplyState for the
 * sprites. Update animates the death shrink, ping blink and selection pulse and advances the model
 * while enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Evolution;
using Assets.Plugins.TiledLocation;
using static Evolution.GameModel.ModelLocation;
using Evolution.Protocols;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Random = UnityEngine.Random;

public class SwfBot : MonoBehaviour, ILocationActor
{
    public Vector2 BotIcoSize;
    public UISprite CrossHair;
    public UISprite CrossHairArrow;
    public UISprite CrossHairFrame;
    public Transform CrossHairFrameRoot;
    public UISprite CrossHairIco;
    public Transform CrossHairRoot;
    public AnimationCurve CrossHairScale;
    public UIAtlas DefIcoAtlas;
    public PhraseLabel FrameLabel;
    public UIAtlas ItemsAtlas;
    public Transform SwfRoot;

    public UIAtlas UnitIcoAtlas;

	public bool IsRamadan = false;
	public Transform FrameVideoRoot;
	public UISprite FrameVideoIco;
	
    public event Action<ILocationActor> ButtonClickEvent;
    public event Action<ILocationActor> FrameClickEvent;

    private BotModel _botModel;
    /// <summary>
    /// One entry per name in _swfList, matched by index and reused across Init calls.
    /// </summary>
    private readonly List<Bot> _botList = new List<Bot>();
    private Vector3 _crossHairScale;
    /// <summary>
    /// Crosshair sprite chosen by ApplyState, restored when the ping blink ends.
    /// </summary>
    private string _crossHairSpriteName = string.Empty;
    /// <summary>
    /// Loop condition of FlashFrame; clearing it ends the coroutine on its next step and resets the
    /// colours to white.
    /// </summary>
    private bool _inFlashFrame;
    /// <summary>
    /// Position on the CrossHairScale curve; Select restarts it at 0.45 seconds.
    /// </summary>
    private float _selTime;
    /// <summary>
    /// Set in Start; until then Init only stores data and CreateModel is deferred.
    /// </summary>
    private bool _started;
    private StateE _state;

    private CompositeDisposable _subscriptions;

    private string[] _swfList;
    private Transform _transform;

    public HuntObjectGraphics.Direction DefaultDirection { get; set; }
    public bool Selected { get; private set; }
    public bool Dead { get; private set; }
    public bool Enabled { get; set; }
    public bool AlwaysSelected { get; private set; }
    public bool Locked { get; private set; }

    /// <summary>
    /// Refresh runs only on an actual change. Init writes _state directly and refreshes once
    /// itself.
    /// </summary>
    public StateE State
    {
        get { return _state; }
        set
        {
            if (_state != value)
            {
                _state = value;
                Refresh();
            }
        }
    }

    public Desc Data { get; private set; }

    public bool IsBombAllowed
    {
        // True for every actor type except NpcUnit.
        get { return (Data.Type != TypeE.NpcUnit); }
    }


    /// <summary>
    /// A value of -1 means the animation is idle. A non-negative value is the seconds elapsed in a
    /// running animation.
    /// </summary>
    private float _deadTime = -1;
    private float _pingTime = -1;

    private readonly Color ORANGE = new Color32(255, 104, 48, 255);

    public void StartPingAnim()
    {
        _pingTime = 0;
    }

    /// <summary>
    /// Radius of the ring that grouped figures stand on. Refresh also widens the crosshair by twice
    /// this value for groups.
    /// </summary>
    private const float C_GROUP_OFFSET = 40f;

    /// <summary>
    /// Subscriptions are created on every enable and disposed in OnDisable, so an object that is
    /// re-enabled subscribes again.
    /// </summary>
    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(HuntObjectGraphics.TurnOnChan.Subscribe(HandleSwfRenderers));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AllyListChangeCommand>(OnAllyListChanged));
    }

    private void OnAllyListChanged (AllyListChangeCommand allyListChangeCommand)
    {
        if (State == StateE.Ally)
        {
            Refresh();
        }
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void OnDestroy()
    {
        foreach (var v in _botList)
        {
            if (v.ghl != null)
            {
                v.ghl.Destroy();
            }
        }
    }

    /// <summary>
    /// Only direct children of SwfRoot are toggled, since foreach over a Transform yields its
    /// immediate children.
    /// </summary>
    private void HandleSwfRenderers(bool b)
    {
        foreach (Transform child in SwfRoot)
        {
            var ren = child.GetComponent<Renderer>();
            if (ren != null)
            {
                ren.enabled = b;
            }
        }
    }

    /// <summary>
    /// A SwfPath of "a,b" gives two figures. All interaction flags are reset, and the overlay is
    /// refreshed immediately, even before a model exists.
    /// </summary>
    public void Init(Desc desc)
    {
        Data = desc;
        _swfList = Data.SwfPath.Split(',');

        if (_started)
        {
            CreateModel();
        }

        _state = desc.State;
        Selected = false;
        Enabled = true;
        Dead = false;
        AlwaysSelected = false;
        Locked = false;
        Refresh();
    }

    /// <summary>
    /// A new BotModel and Pathfinder are built only when none exists or the mask changed; otherwise
    /// the model is reused and its graphics list is refilled. Walking and idle stay enabled only if
    /// every figure has those animations, and the model starts in Idle when idle is enabled,
    /// otherwise in Walk.
    /// </summary>
    private void CreateModel()
    {
        if (_botModel == null || _botModel.PathfinderLink.MaskData != Data.Mask)
        {
            var pf = new Pathfinder(Data.Mask, false);
            _botModel = new BotModel(Assets.Plugins.TiledLocation.MaskSpaceModel.Location, pf, DefaultDirection);
        }

        bool eWalking = true;
        bool eIdle = Data.EnableIdle;

        _botModel.GraphicsHolderLink.Clear();

        // Destroys surplus figures when the new list is shorter. For example, with three existing
        // and two names, index 2 is destroyed and removed.
        if (_botList.Count > _swfList.Length)
        {
            for (int i = _swfList.Length; i < _botList.Count; ++i)
            {
                _botList[i].ghl.Destroy();
                Destroy(_botList[i].swf.gameObject);
            }
            _botList.RemoveRange(_swfList.Length, _botList.Count - _swfList.Length);
        }

        for (int iPath = 0; iPath < _swfList.Length; ++iPath)
        {
            // The trimmed name fills both {0} placeholders, as folder and file name.
            string swfPath = Utils.F("_Z/_swf/{0}/{0}.swf", _swfList[iPath].Trim());
            var bot = iPath >= _botList.Count ? null : _botList[iPath];
            if (bot == null)
            {
                bot = new Bot();

                bot.swf = Utils.NewGameObj(SwfRoot, "inst").AddComponent<MovieClipBehaviour>();
                bot.swf.gameObject.layer = gameObject.layer;
                bot.swf.transform.localScale = Data.SwfScale*100.0f;
                bot.swf.useFastRenderer = true;
                bot.swf.Awake();

                _botList.Add(bot);
            }

            if (bot.ghl == null)
            {
                bot.ghl = new HuntObjectGraphics(bot.swf, _transform, DefaultDirection) {SwfPath = swfPath};
            }
            else
            {
                bot.ghl.SetDefaults(DefaultDirection);
                bot.ghl.SwfPath = swfPath;
            }

            // Groups of two or more stand on a ring, with figure i at angle i/n·360° around Z.
            // With n=3, r is 0, 1/3 and 2/3, giving 0°, 120° and 240° at radius 40, for example
            // (40,0) and (-20,34.6). AnimFrameOffset receives the same fraction r.
            if(_swfList.Length >= 2)
            {
                var r = ((float)iPath)/((float)_swfList.Length);
                var offset = Quaternion.AngleAxis(r*360.0f, new Vector3(0.0f, 0.0f, 1.0f))*new Vector3(1.0f, 0.0f, 0.0f)*C_GROUP_OFFSET;

                bot.swf.transform.localPosition = offset;
                bot.ghl.AnimFrameOffset = r;
            }
            else
            {
                bot.swf.transform.localPosition = Vector3.zero;
                bot.ghl.AnimFrameOffset = 0.0f;
            }
            eWalking = eWalking && !bot.ghl.IsEmptyWalking();
            eIdle = eIdle && !bot.ghl.IsEmptyIdle();
            _botModel.GraphicsHolderLink.Add(bot.ghl);
        }

        // An AnimSpeed of 0 leaves the model's speed as it was.
        if (Data.AnimSpeed != 0)
        {
            _botModel.Speed = Utils.GetPercent(24, Data.AnimSpeed);
        }
        _botModel.EnableWalking = eWalking;
        _botModel.EnableIdle = eIdle;
        _botModel.State = eIdle ? HuntObjectGraphics.State.Idle : HuntObjectGraphics.State.Walk;
        _botModel.UpdateView();
    }
    
    private class Bot
    {
        public HuntObjectGraphics ghl;
        public MovieClipBehaviour swf;
    }

    /// <summary>
    /// t runs between 0 and 1 as sin(4·time) swings, so the overlay fades between orange and white
    /// about every 1.57 seconds.
    /// </summary>
    private IEnumerator FlashFrame()
    {
        _inFlashFrame = true;
        while (_inFlashFrame)
        {
            var t = Mathf.Sin(4*Time.time)/2.0f + 0.5f;
            var color = Color.Lerp(ORANGE, Color.white, t);
            CrossHairArrow.color = CrossHairIco.color = CrossHairFrame.color = color;
            yield return null;
        }
        CrossHairArrow.color = CrossHairIco.color = CrossHairFrame.color = Color.white;
    }

    private void Refresh()
    {
	    // The crosshair is hidden for a boss unit on the start location while the named tutorial
	    // has not been started.
	    bool hideCrossHairIfTutorialStarted = false;
		if (!TutorialsController.I.IsTutorialStarted("TutorialFirstBossAttack") && Data.Data is UnitGroupData
		    && (Data.Data as UnitGroupData).IsBoss
		    && ModelGame.I.CurrentLocation.PersistId == ModelGame.I.ServerData.Settings.StartLocation.Id)
	    {
		    hideCrossHairIfTutorialStarted = true;
	    }

        // Reads Data.State rather than the current _state. An ally with the stored flag set
        // flashes and becomes AlwaysSelected, which Refresh never clears.
        var hasIntel = Data.State == StateE.Ally && ModelGame.I.Values.Get("HAS_INTEL_FLAG", false);
        if (hasIntel)
        {
            StartCoroutine(FlashFrame());
        }
        else
        {
            _inFlashFrame = false;
        }
        if (hasIntel)
        {
            AlwaysSelected = true;
        }

        // Recruit always counts as drawn, even when not selected.
        var drawCrosshair = Selected || AlwaysSelected || _state == StateE.Recruit;

        ApplyState();

	    // The frame shows only when the crosshair is drawn, the actor is enabled, the state is not
	    // Unfocused and the tutorial does not hide it.
	    CrossHairFrameRoot.gameObject.SetActive(drawCrosshair && Enabled
	                                            && _state != StateE.Unfocused && !hideCrossHairIfTutorialStarted);

		// The video button is hidden first, and shown again only inside a visible frame for a boss
		// that has a video sprite.
		FrameVideoRoot.gameObject.SetActiveRecursively(false);
		if (CrossHairFrameRoot.gameObject.active)
		{
			var videoButtonSprite = GetVideoButtonSpriteOrVideoName();
			if (videoButtonSprite != null)
			{
				FrameVideoRoot.gameObject.SetActiveRecursively(true);
				FrameVideoIco.spriteName = videoButtonSprite;
				FrameVideoIco.MakePixelPerfect();
			}
		}

		if (drawCrosshair && Enabled)
        {
            CrossHair.color = Color.white;
        }
        else
        {
            CrossHair.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
        }

        // MakePixelPerfect resets the size, and groups then add 80 units in x and y so the
        // crosshair encloses the ring of radius 40.
        if (_swfList.Length >= 2)
        {
            CrossHair.MakePixelPerfect();
            CrossHair.transform.localScale = CrossHair.transform.localScale + new Vector3(1.0f, 1.0f, 0.0f)*C_GROUP_OFFSET*2.0f;
        } else
        {
            CrossHair.MakePixelPerfect();
        }

        CrossHairRoot.transform.localScale = Data.CrossHairScale;
        // Dead forces the root visible, and Update's death animation then shrinks it.
        CrossHairRoot.gameObject.gameObject.SetActive((Enabled && _state != StateE.Unfocused && !hideCrossHairIfTutorialStarted) || Dead);
    }

    /// <summary>
    /// Sets atlas, sprites and label per state. Unfocused has no case and keeps the previous
    /// sprites. Hided deactivates the whole actor, and Recruit reactivates it.
    /// </summary>
    private void ApplyState()
    {
        switch (_state)
        {
            case StateE.Attack:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("cross_hair_ico");
                CrossHairFrame.SetSprite("frame_red");
                CrossHairArrow.SetSprite("arrow_red");
                CrossHair.SetSprite("cross_hair");
                FrameLabel.SetPhrase("Attack");
                break;
            case StateE.Bomb:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("ico_nuke_red");
                CrossHairFrame.SetSprite("frame_red");
                CrossHairArrow.SetSprite("arrow_red");
                CrossHair.SetSprite("cross_hair");
                FrameLabel.SetPhrase("NukeLabel");
                break;
            case StateE.Collect:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("collect_ico");
                CrossHairFrame.SetSprite("frame_green");
                CrossHairArrow.SetSprite("arrow_green");
                CrossHair.SetSprite("cross_hair_green");
                FrameLabel.SetPhrase("Collect");
                break;
            case StateE.Speak:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("ico_speak");
                CrossHairFrame.SetSprite("frame_green");
                CrossHairArrow.SetSprite("arrow_green");
                CrossHair.SetSprite("cross_hair_green");
                FrameLabel.SetPhrase("NpcSpeak");
                break;
            case StateE.Recruit:
                if (_transform != null)
                {
                    _transform.gameObject.SetActiveRecursively(true);
                }
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("warning");
                CrossHairFrame.SetSprite("frame_orange");
                CrossHairArrow.SetSprite("arrow_orange");
                CrossHair.SetSprite("player_marker_orange");
                FrameLabel.SetPhrase("NpcSpeak");
                break;
            case StateE.Player:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("ico_forces");
                CrossHairFrame.SetSprite("frame_green");
                CrossHairArrow.SetSprite("arrow_green");
                CrossHair.SetSprite("player_marker");
                FrameLabel.SetPhrase("LabelProfile");
                break;
            case StateE.Ally:
            	CrossHairIco.atlas = DefIcoAtlas;
                CrossHairIco.SetSprite("ico_speak");
                CrossHairFrame.SetSprite("frame_green");
                CrossHairArrow.SetSprite("arrow_green");
                CrossHair.SetSprite("player_marker");
                FrameLabel.SetPhrase("NpcSpeak");
                break;
            // Both item states stop the flashing frame and take an icon from ItemsAtlas stretched
            // to BotIcoSize.
            case StateE.Grenade:
            case StateE.Medpack:
                _inFlashFrame = false;
            	CrossHairIco.atlas = ItemsAtlas;
                CrossHairIco.SetSprite(_state == StateE.Grenade ? "111563_3_3255_152942_e_g4l" : "114766_3_3181_113540_gm2_01");
                CrossHairIco.StretchSprite(BotIcoSize);
                CrossHairFrame.SetSprite("frame_green");
                CrossHairArrow.SetSprite("arrow_green");
                CrossHair.SetSprite("player_marker");
                FrameLabel.SetPhrase("NpcSpeak");
                break;
            case StateE.BotIco:
            	CrossHairIco.atlas = UnitIcoAtlas;
                // Falls back to the default icon when the Desc has no IcoName.
                CrossHairIco.SetSprite((Data.IcoName != string.Empty) ? Data.IcoName : "cross_hair_ico");
                CrossHairIco.StretchSprite(BotIcoSize);
                CrossHairFrame.SetSprite("frame_orange");
                CrossHairArrow.SetSprite("arrow_orange");
                CrossHair.SetSprite("cross_hair_boss");
                FrameLabel.SetPhrase("Attack");
                break;
            case StateE.Hided:
                if (_transform != null)
                {
                    _transform.gameObject.SetActiveRecursively(false);
                }
                break;
        }
        _crossHairSpriteName = CrossHair.spriteName;
    }

	/// <summary>
	/// Returns null unless the actor is a LocationUnit boss whose group is the boss of one of three
	/// configured locations. With getVideoName, it returns a fixed video name, checking those
	/// locations in the order written. Otherwise it returns the unit's SwfName plus "_video" as a
	/// sprite name.
	/// </summary>
	private string GetVideoButtonSpriteOrVideoName(bool getVideoName = false)
	{
		if (Data.Type == TypeE.LocationUnit)
		{
			var unitGroupData = Data.Data as UnitGroupData;
			if (unitGroupData != null && unitGroupData.UnitsGroup.IsBoss)
			{
				var serverSettings = ModelGame.I.ServerData.Settings;
				bool isAmbal = IsBoss(serverSettings.AmbalLocation,  unitGroupData.UnitsGroup);
				bool isDomimion = IsBoss(serverSettings.DominionLocation, unitGroupData.UnitsGroup);
				bool isMeeting = IsBoss(serverSettings.MeetingLocation, unitGroupData.UnitsGroup);
				if (isAmbal || isDomimion || isMeeting)
				{
					if (getVideoName)
					{
						if (isAmbal)
						{
							return "ambal";
						}
						if (isDomimion)
						{
							return "dominion";
						}
						if (isMeeting)
						{
							return "outro";
						}
						return null;
					}

					Debug.Log(unitGroupData.SwfName + "_video");
					return unitGroupData.SwfName + "_video";
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Compares against the first bot flagged IsBoss in the location by group id. A null location
	/// gives false.
	/// </summary>
	private bool IsBoss(Location location, UnitGroupLocation boss)
	{
		if (location != null)
		{
			var meetingBoss = Utils.Find(location.Bots, x => x.IsBoss);
			return meetingBoss != null && meetingBoss.GroupId.Id == boss.GroupId.Id;
		}
		return false;
	}

	private void Update()
    {
        // Nothing runs before Init has supplied data.
        if (Data == null)
        {
            return;
        }

        if (Dead)
        {
            if (_deadTime >= 0.0f)
            {
                // The scale shrinks linearly over one second; at _deadTime 0.5 it is half of
                // Data.CrossHairScale. The timer returns to -1 after one second.
                CrossHairRoot.transform.localScale = Vector3.Lerp(Data.CrossHairScale, Vector3.zero, _deadTime/1.0f);
                _deadTime += Time.deltaTime;
                if (_deadTime >= 1.0f)
                {
                    _deadTime = -1.0f;
                }
            }
        }

        if (_pingTime >= 0.0f)
        {
            // The 0.9 seconds are cut into 0.15-second slots whose parity toggles the sprite. For
            // example, 0.2/0.15 floors to 1, which is odd, so the original shows; even slots swap
            // between the boss and plain crosshair. This gives three blinks, and the original is
            // restored at the end.
            var r = Mathf.FloorToInt(Mathf.Clamp(_pingTime, 0.0f, 0.9f)/0.15f)%2;
            CrossHair.spriteName = r > 0.001f ? _crossHairSpriteName : ((_crossHairSpriteName == "cross_hair_boss") ? "cross_hair" : "cross_hair_boss");

            _pingTime += Time.deltaTime;
            if (_pingTime >= 0.9f)
            {
                CrossHair.spriteName = _crossHairSpriteName;
                _pingTime = -1.0f;
            }
        }

        if (Selected && Enabled)
        {
            // Overrides the crosshair scale every frame while selected, sampling the curve from
            // 0.45 onward.
            float scale = CrossHairScale.Evaluate(_selTime);
            CrossHairRoot.transform.localScale = scale*Data.CrossHairScale;
            _selTime += Time.deltaTime;
        }
        if(Enabled)
        {
            // The model is advanced only while enabled, so disabled actors freeze in place.
            _botModel.Act(Time.deltaTime);
        }
    }

    private void OnButtonClick(GameObject sender)
    {
        if (!Enabled || Locked)
        {
            return;
        }

        if (ButtonClickEvent != null)
        {
            ButtonClickEvent(this);
        }
    }

	/// <summary>
	/// Unlike the other handlers, this one is not blocked by Enabled or Locked.
	/// </summary>
	private void OnVideoButtonClick(GameObject sender)
	{
		var videoName = GetVideoButtonSpriteOrVideoName(true);
		if (videoName!=null)
		{
			ModelGame.I.PlayVideo(videoName, null);
		}
	}

	private void OnFrameButtonClick(GameObject sender)
    {
        if (!Enabled || Locked)
        {
            return;
        }

        // A click while flashing consumes the intel: it clears the stored flag, drops
        // AlwaysSelected and refreshes. FrameClickEvent is still raised afterwards.
        if (_inFlashFrame)
        {
            _inFlashFrame = false;
            ModelGame.I.Values.Set<bool>("HAS_INTEL_FLAG", false);

            SetAlwaysSelected(false);
            Refresh();
        }


        if (FrameClickEvent != null)
        {
            FrameClickEvent(this);
        }
    }

    public void Select(bool value)
    {
        if (Selected == value)
        {
            return;
        }
        _selTime = 0.45f;

        Selected = value;
        Refresh();
    }

    public void SetDead(bool value)
    {
        if (Dead != value)
        {
            Dead = value;
            Refresh();
        }
    }

    public void StartDeadAnim()
    {
        // Has visible effect only while Dead, since Update checks Dead before running the shrink.
        _deadTime = 0.0f;
    }

    public void SetEnabled(bool value)
    {
        if (Enabled == value)
        {
            return;
        }

        Enabled = value;
        Refresh();
    }

    public void SetAlwaysSelected(bool value)
    {
        if (AlwaysSelected == value)
        {
            return;
        }

        AlwaysSelected = value;
        Refresh();
    }

    /// <summary>
    /// Does not refresh the overlay; it only blocks the button and frame click handlers.
    /// </summary>
    public void Lock(bool value)
    {
        Locked = value;
    }

    public Transform GetTransform()
    {
        return _transform;
    }

    public SwfBot GetBot()
    {
        return this;
    }

    public LocationTrashGamePointController GetTrashGamePoint()
    {
        return null;
    }

    private void Awake()
    {
        _transform = transform;
    }

    /// <summary>
    /// Builds the model here when Init has already supplied data.
    /// </summary>
    private void Start()
    {
        _started = true;

        if (Data != null)
        {
            CreateModel();
        }
    }

    public enum StateE
    {
        Attack,
        Collect,
        Speak,
        Recruit,
        BotIco,
        Bomb,
        Player,
        Ally,
        Grenade,
        Medpack,
        Unfocused,
        Hided,
    }

    public enum TypeE
    {
        Anomaly,
        UnitDead,
        SabotageUnit,
        DominionUnit,
        NpcUnit,
        PlayerUnit,
        TraderUnit,
        QuestUnit,
        OverlordUnit,
        LocationUnit,
    }

    public class Desc
    {
        public readonly int IndexOnLocation;
        public readonly TypeE Type;
        public int AnimSpeed;
        public Tuple<int, int> Coord;
        public Vector3 CrossHairScale;
        public object Data;
        public MaskData Mask;
        public StateE State;
        public List<MutableTuple<Unit, int>> Units;
        public bool EnableIdle = true;
        public string IcoName = string.Empty;
        public string SwfPath = string.Empty;
        public Vector3 SwfScale = Vector3.one;

        /// <summary>
        /// IndexOnLocation is -1 when no index is given.
        /// </summary>
        public Desc(TypeE type)
        {
            Type = type;
            IndexOnLocation = -1;
        }

        public Desc(TypeE type, int indexOnLocation)
        {
            Type = type;
            IndexOnLocation = indexOnLocation;
        }
    }
}
