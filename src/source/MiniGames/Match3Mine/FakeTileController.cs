/*
 * Plays the effect of a collected mine tile's bonus flying to the GUI. FakeThisTile copies the
 * tile's sprite, count and position onto this object. It shrinks Root with a scale tween that
 * parks the object when it finishes. It also tweens this controller through FakeTileProperty,
 * which moves IconForAnim toward an indicator and fades it along the game's alpha curve. Awake
 * must run first, because it builds both tween configs and the audio source, and a coroutine plays
 * a fly sound and then a collect sound.
 */
using Evolution.GameModel;
using System.Collections;
using UnityEngine;

public class FakeTileController : MonoBehaviour
{
    public Transform Root;
    public UISprite Frame;
    public UISprite Icon;
    public UILabel Count;

    public UISprite IconForAnim;

    public AudioSource SoundFxSource;

    private Transform _tr;
    private TweenConfig _scaleConf;
    private FakeTileController.FakeTileProperty _ftprop;
    private TweenConfig _animConf;

    /// <summary>
    /// Yield instructions created once and shared by every instance, so they are not rebuilt on
    /// each play.
    /// </summary>
    private static WaitForSeconds Tick01 = new WaitForSeconds(0.1f);
    private static WaitForSeconds Tick05 = new WaitForSeconds(0.5f);
    private static WaitForSeconds Tick07 = new WaitForSeconds(0.7f);

    /// <summary>
    /// Set on each FakeThisTile call and true only for Diamond bonuses; it picks the longer delay
    /// and the valuable collect clip.
    /// </summary>
    private bool _valuable;

    private IEnumerator PlaySoundFx()
    {
        // Without a SoundController nothing plays and the coroutine ends.
        if (SoundController.I == null) yield break;

        SoundFxSource.Stop();
        SoundFxSource.volume = SoundController.I.Volume;
        yield return new WaitForSeconds(0.1f);

        AudioClip ac = SoundController.I.GetMatch3Clip("mg2_item_fly");
        // If the fly clip is missing, the collect clip is skipped too.
        if (ac == null) yield break;

        SoundFxSource.clip = ac;
        SoundFxSource.Play();
        // The collect sound starts 0.5 s after the fly sound, or 0.7 s for diamonds.
        yield return !_valuable ? Tick05 : Tick07;

        ac = SoundController.I.GetMatch3Clip(!_valuable ? "mg2_item_collect" : "mg2_item_collect_valueable");
        SoundFxSource.clip = ac;
        SoundFxSource.Play();
    }

    public void FakeThisTile(MineTileController tile)
    {
        // Stops tweens still running on Root from an earlier call before its scale is reset.
        Go.killAllTweensWithTarget(Root);

        Icon.spriteName = tile.BonusSprite.spriteName;
        IconForAnim.spriteName = tile.BonusSprite.spriteName;

        Count.text = tile.BonusCountLbl.text;
        _tr.localPosition = tile.LocPosition;
        _valuable = tile.BonusType.Item1 == ServerData.Item.TypeE.Diamond;

        // Root goes back to full size, then shrinks to 0.05 over about 0.18 s, after which the
        // onComplete in Awake moves the object to local (0, 500, -1).
        Root.localScale = Vector3.one;
        Go.to(Root, 0.17777778f, _scaleConf);

        IconForAnim.transform.localPosition = Vector3.zero;

        var btype = tile.BonusType.Item1;

        // In game type One the target is the indicator whose type matches the bonus, and with no
        // match neither the flight tween nor the sound starts. Otherwise the single energy
        // indicator of GameGui2 is used.
        if (MineGameController.GameType == MineGameController.GameTypeE.One)
        {
            // select target
            for (int i = 0; i < MineGameController.I.GameGui.IndicatorPositions.Count; i++)
            {
                var sip = MineGameController.I.GameGui.IndicatorPositions[i];
                if (sip.Item1 == btype)
                {
                    _ftprop.SetEndPos(sip.Item2.position);
                    Go.to(this, 0.44444445f, _animConf);

                    StartCoroutine(PlaySoundFx());
                    break;
                }
            }
        }
        else
        {
            var ipos = MineGameController.I.GameGui2.IndicatorPosition;
            _ftprop.SetEndPos(ipos.position);
            Go.to(this, 0.44444445f, _animConf);

            StartCoroutine(PlaySoundFx());
        }
    }

    /// <summary>
    /// Custom tween property: prepareForUse resets the icon to its local origin and full opacity
    /// and records its world start position, then each tick places and fades it.
    /// </summary>
    public class FakeTileProperty : AbstractTweenProperty
    {
        private Vector3 _startPos;
        private Vector3 _endPos;
        private readonly FakeTileController _owner;

        public FakeTileProperty(FakeTileController owner) : base(false)
        {
            _owner = owner;
        }

        public void SetEndPos(Vector3 endPos)
        {
            _endPos = endPos;
        }

        public override void prepareForUse()
        {
            _owner.IconForAnim.transform.localPosition = Vector3.zero;
            _owner.IconForAnim.color = Color.white;
            _startPos = _owner.IconForAnim.transform.position;
        }

        public override void tick(float totalElapsedTime)
        {
            // Eased progress from 0 to 1 over the tween's duration. With a linear ease, 0.222 s
            // into the 0.444 s flight gives k = 0.5, which puts the icon halfway between start and
            // end.
            var k = _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
            var pos = Vector3.Lerp(_startPos, _endPos, k);
            _owner.IconForAnim.transform.position = pos;
            // Alpha comes from the controller's curve sampled at the same progress, so the fade
            // follows the flight.
            var alpha = MineGameController.I.FakeAnimAlpha.Evaluate(k);
            _owner.IconForAnim.color = new Color(1, 1, 1, alpha);
        }
    }

    private void Awake()
    {
        _tr = transform;
        // scale(0.05f, false) sets an absolute target scale rather than one relative to the
        // current scale.
        _scaleConf = new TweenConfig()
            .onComplete((at) =>
            {
                _tr.localPosition = new Vector3(0, 500, -1);
            })
            .scale(0.05f, false);
        _ftprop = new FakeTileController.FakeTileProperty(this);
        _animConf = new TweenConfig().addTweenProperty(_ftprop);

        // sounds
        SoundFxSource = gameObject.AddComponent<AudioSource>();
        SoundFxSource.playOnAwake = false;
        SoundFxSource.bypassEffects = true;
    }
}
