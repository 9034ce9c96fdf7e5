/*
 * Drives the on-screen view of one assault unit. It builds one or more animated sprite bots from
 * the unit's swf list and places them along the line from the unit's tile to its target tile. Each
 * frame it picks a facing and a moving or idle state, fades an HP bar in and out when life
 * changes, and counts down pooled damage labels spawned on taps. Init and Start may come in either
 * order: Start builds the bots if a unit is already set, and Init builds them if Start has already
 * run, so an Init after Start rebuilds them for the new unit.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.TiledLocation;
using static Assets.Plugins.TiledLocation.MaskSpaceModel;
using Evolution.GameModel.Assaults;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class AssaultUnit : MonoBehaviour
{
    /// <summary>
    /// One sprite in the group: its movie clip component and the graphics object that sets its
    /// state and frames.
    /// </summary>
    public class Bot
    {
        public float AnimOffset;
        public MovieClipBehaviour swf;
        public HuntObjectGraphics ghl;
    }

    public Assaulter Unit { get; private set; }
    public Transform SwfRoot;
    public BotHpBar HpBar;
    public GameObject DamageLabelPrefab;

    private List<Bot> _botList = new List<Bot>();
    private HuntObjectGraphics.Direction _direction;
    private HuntObjectGraphics.State _state;
    private Transform _poolNode;
    private bool _started;
    private const float cGroupOffset = 40f;
    /// <summary>
    /// Each entry pairs a spawned label with its remaining seconds, which start at 3 and are
    /// counted down in Update.
    /// </summary>
    private readonly List<MutableTuple<DamageLabel2, float>> _damageLabels = new List<MutableTuple<DamageLabel2, float>>();
    private float _life;
    /// <summary>
    /// Seconds into the current 0.5 s HP bar fade; -1 means no fade is running.
    /// </summary>
    private float _lifeShowTime = -1;
    /// <summary>
    /// Hold timer set to 1 s on each life change; once it reaches 0 the bar fades out.
    /// </summary>
    private float _lifeTime;

    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Copying the current life here keeps UpdateLife from treating the starting value as a change,
    /// so the bar stays hidden until life actually moves.
    /// </summary>
    public void Init(Assaulter unit, Transform poolNode) {
        Unit = unit;
        _poolNode = poolNode;
        _life = unit.Life;

        HpBar.gameObject.SetActive(false);
        if (_started) {
            CreateModel();
        }
    }

    private void OnEnable() {
        _subscriptions = new CompositeDisposable();
        // Shows or hides every sprite renderer whenever the shared channel publishes; the
        // subscription is disposed in OnDisable.
        _subscriptions.Add(HuntObjectGraphics.TurnOnChan.Subscribe(HandleSwfRenderers));
    }

    private void HandleSwfRenderers(bool b) {
        foreach (Transform child in SwfRoot) {
            Renderer renderer = child.GetComponent<Renderer>();
            if (renderer != null) {
                renderer.enabled = b;
            }
        }
    }

    private void Start() {
        _started = true;
        if (Unit != null) {
            CreateModel();
        }
    }

    private void OnDisable() {
        _subscriptions.Dispose();

        foreach (var damageLabel in _damageLabels) {
            // Labels still on screen are handed back to the pool along with their remaining time
            // and reparented under the pool node.
            PoolManager.Pools["AssaultDamage"].Despawn(damageLabel.Item1.transform, damageLabel.Item2);
            damageLabel.Item1.transform.parent = _poolNode;
        }
        _damageLabels.Clear();
    }

    private void OnDestroy() {
        foreach (Bot bot in _botList) {
            if (bot.ghl != null) {
                bot.ghl.Destroy();
            }
        }
    }

    /// <summary>
    /// Reconciles _botList with SwfList: bots past the list length are destroyed, existing ones are
    /// reused with a new swf path, and missing ones are created. With 3 bots and a list of 2, index
    /// 2 is destroyed and removed.
    /// </summary>
    private void CreateModel() {
        if (_botList.Count > Unit.Bot.SwfList.Length) {
            for (int i = Unit.Bot.SwfList.Length; i < _botList.Count; i++) {
                _botList[i].ghl.Destroy();
                Destroy(_botList[i].swf.gameObject);
            }
            _botList.RemoveRange(Unit.Bot.SwfList.Length, _botList.Count - Unit.Bot.SwfList.Length);
        }
        
        for (int i = 0; i < Unit.Bot.SwfList.Length; i++) {
            string swfPath = Utils.F("_Z/_swf/{0}/{0}.swf", Unit.Bot.SwfList[i]);

            Bot bot = i >= _botList.Count ? null : _botList[i];
            if (bot == null) {
                bot = new Bot();
                bot.swf = Utils.NewGameObj(SwfRoot, "inst").AddComponent<MovieClipBehaviour>();
                bot.swf.gameObject.layer = gameObject.layer;
                bot.swf.transform.localScale = Vector3.one * 100f;
                bot.swf.useFastRenderer = true;
                bot.swf.Awake();
                _botList.Add(bot);
            }
            if (bot.ghl == null) {
                bot.ghl = new HuntObjectGraphics(bot.swf, transform, HuntObjectGraphics.Direction.NW) {
                    SwfPath = swfPath
                };
            } else {
                bot.ghl.SwfPath = swfPath;
            }

            // Two or more bots are spread evenly on a circle of radius 40. For 4 bots, i = 1 gives
            // anim 0.25, a 90° turn about z, local position (0, 40, 0), and an AnimFrameOffset of
            // 0.25.
            if (Unit.Bot.SwfList.Length >= 2) {
                float anim = (float) i/Unit.Bot.SwfList.Length;
                Quaternion rot = Quaternion.AngleAxis(anim*360, new Vector3(0, 0, 1));
                bot.swf.transform.localPosition = rot*new Vector3(1,0,0)*cGroupOffset;
                bot.ghl.AnimFrameOffset = anim;
            }
            else {
                bot.swf.transform.localPosition = Vector3.zero;
                bot.ghl.AnimFrameOffset = 0;
            }
        }
    }

    private void UpdateView() {
        for (int i = 0; i < _botList.Count; i++) {
            _botList[i].ghl.SetState(_state, _direction);
        }
    }

    /// <summary>
    /// Keeps the HP bar in step with Unit.Life. A change updates the bar and restarts the 1 s hold.
    /// Without a change, the hold counts down and starts a fade-out when it runs out. The fade
    /// alpha is showTime / 0.5, so 0.25 s into a fade-in gives 0.5 opacity.
    /// </summary>
    private void UpdateLife() {
        if (Mathf.Abs(_life - Unit.Life) > 0.0001f) {
            _life = Unit.Life;
            HpBar.SetHealth(Unit.Life01, (int) _life);
            // Only a bar at rest starts a new fade-in; a change during the hold leaves any running
            // fade alone.
            if (_lifeTime == 0f) {
                _lifeShowTime = 0;
            }
            _lifeTime = 1f;
        } else {
            if (_lifeTime > 0) {
                if ((_lifeTime -= Time.deltaTime) <= 0) {
                    _lifeTime = 0;
                    _lifeShowTime = 0;
                }
            }
        }
        if (_lifeShowTime >= 0) {
            _lifeShowTime += Time.deltaTime;
            float alpha = Mathf.Clamp(_lifeShowTime/0.5f, 0f, 1f);
            if (_lifeTime == 0) {
                HpBar.SetAlpha(1 - alpha);
                if (alpha == 1) {
                    _lifeShowTime = -1;
                    HpBar.gameObject.SetActive(false);
                }
            } else {
                // _lifeTime is exactly 1 only on the frame of a change, so the bar is activated
                // there.
                if (_lifeTime == 1) {
                    HpBar.gameObject.SetActive(true);
                }
                HpBar.SetAlpha(alpha);
                if (alpha == 1) {
                    _lifeShowTime = -1;
                }
            }
        }
    }

    private void ShowDamage(int value) {
        var damageLabel = PoolManager.Pools["AssaultDamage"].Spawn(DamageLabelPrefab.transform).GetComponent<DamageLabel2>();
        damageLabel.Init(false, string.Format("-{0}", value));
        damageLabel.transform.parent = transform;
        damageLabel.transform.localScale = Vector3.one;
        damageLabel.transform.localPosition = Vector3.zero;
        _damageLabels.Add(MutableTuple.Create(damageLabel, 3f));

        // Restacks the labels so the newest sits at y 0 and older ones rise 20 each: with three
        // labels, indices 0, 1 and 2 get y 40, 20 and 0.
        for (int i = 0; i < _damageLabels.Count; i++) {
            Vector3 localPos = _damageLabels[i].Item1.transform.localPosition;
            localPos.y = 20*(_damageLabels.Count - 1 - i);
            _damageLabels[i].Item1.transform.localPosition = localPos;
        }
    }

    private void Update() {
        // Counts each label down and returns expired ones to the pool; RemoveAll drops them from
        // the list in the same pass.
        _damageLabels.RemoveAll(item => {
            if ((item.Item2 -= Time.deltaTime) <= 0) {
                item.Item1.transform.parent = _poolNode;
                PoolManager.Pools["AssaultDamage"].Despawn(item.Item1.transform);
                return true;
            }
            return false;
        });
        if (_botList.Count == 0 ) {
            return;
        }
        // Tile coordinates are truncated to ints. The view position is orig plus PosAlpha of the
        // way to target, so PosAlpha 0.5 gives the midpoint.
        Vector2 orig = Location.TileToViewport(new Tuple<int, int>((int)Unit.Coord.x, (int)Unit.Coord.y));
        Vector2 target = Location.TileToViewport(new Tuple<int, int>((int)Unit.Target.x, (int)Unit.Target.y));

        Vector2 pos = orig;

        Vector2 dir = target - orig;
        float len = dir.magnitude;
        if (len > 0) {
            dir.Normalize();
            pos = orig + dir*len*Unit.PosAlpha;
        }

        // Moving maps to state value 1; every other unit state maps to 0.
        State = (HuntObjectGraphics.State)(Unit.State == Assaulter.StateE.Moving ? 1 : 0);
        Vector2 angle = Unit.Direction;
        // Picks a facing from the angle to +x: under 45° is NE, over 135° is SW, and otherwise the
        // sign of y decides. For example, (0, 1) gives 90° and y ≥ 0, so SE.
        float angleRad = Mathf.Acos(Vector2.Dot(angle, new Vector2(1,0)));
        if (angleRad < Mathf.PI * 0.25f) {
            Direction = HuntObjectGraphics.Direction.NE;
        }
        else if (angleRad > Mathf.PI * 3/4) {
            Direction = HuntObjectGraphics.Direction.SW;
        }
        else if (angle.y >= 0 ) {
            Direction = HuntObjectGraphics.Direction.SE;
        }
        else if ( angle.y < 0) {
            Direction = HuntObjectGraphics.Direction.NW;
        }
        // Only the first bot's graphics object is given the position.
        _botList[0].ghl.SetSpriteCoordinates(pos);
        UpdateLife();
    }

    /// <summary>
    /// Both setters call UpdateView only when the value changes, so SetState is not reissued every
    /// frame.
    /// </summary>
    private HuntObjectGraphics.Direction Direction {
        get { return _direction; }
        set {
            if (_direction != value) {
                _direction = value;
                UpdateView();
            }
        }
    }

    private HuntObjectGraphics.State State {
        get { return _state; }
        set {
            if (_state != value) {
                _state = value;
                UpdateView();
            }
        }
    }

    /// <summary>
    /// Shows a label only when the unit reports positive tap damage.
    /// </summary>
    private void OnClick(GameObject sender) {
        int dmg = Unit.TapDamage();
        if (dmg > 0) {
            ShowDamage(dmg);
        }
    }
}
