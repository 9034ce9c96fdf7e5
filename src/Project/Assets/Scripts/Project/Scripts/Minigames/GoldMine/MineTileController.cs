/*
 * A tile in the gold-mine grid that shows a colour sprite, an aura while taken or started, an
 * optional bonus icon with a count, and an arrow toward a neighbouring cell. X and Y are grid
 * coordinates; each cell is 78 local units apart, and a larger Y sits lower. SetYAndAnimate moves
 * a tile down the grid. A taken tile first plays its effect through MineGameController, credits
 * its bonus to shared counters and restarts above the board. Each move pushes out a shared
 * input-lock time, and Awake must run before ForceY or SetYAndAnimate because both use the cached
 * transform.
 */
using Assets.Plugins.Evolution.GUI.Location;
using UnityEngine;
using System;

/**
 * Mine tile, that is presented on screen as separate entity
 */
public class MineTileController : MonoBehaviour
{
    /// <summary>
    /// TICK is the fall time per cell and DELAY is the wait before a tween starts, so a three-cell
    /// fall ends 4/9 s after it begins.
    /// </summary>
    public const float TICK = 1f/9;
    public const float DELAY = 1f/9;
    public const float FAKE_SCALE_TIME = 0.6f/3.375f;
    public const float FAKE_ANIM_TIME = 0.6f/1.35f;

    /// <summary>
    /// Base local height for tiles placed above the board before they fall; ForceY stacks them
    /// upward from here by takenCount minus Y.
    /// </summary>
    private const int LOW_MOST_NEW = 200;

    public enum TileColor
    {
        GREEN,
        BLUE,
        VIOLET,
        ORANGE,
        TEST01,
        TEST02,
        TEST03,
        BONUS
    };

    public UISprite ColorSprite;
    public UISprite Aura;
    public UISprite BonusSprite;
    public UILabel BonusCountLbl;
    public Transform ArrowPivot;
    public UISprite Arrow;

    /// <summary>
    /// Index into Sprites and TileColor, so it is valid from 0 to 7.
    /// </summary>
    private int _color;
    private bool _taken;
    private Tuple<ServerData.Item.TypeE> _bonusType;
    private int _bonusCount;
    private Transform _tr;
    /// <summary>
    /// Arrow rotations, chosen by the dx and dy offsets in ShowArrowTo.
    /// </summary>
    private static readonly Quaternion Right = Quaternion.Euler(0, 0, 180);
    private static readonly Quaternion Left = Quaternion.Euler(0, 0, 0);
    private static readonly Quaternion Top = Quaternion.Euler(0, 0, 90);
    private static readonly Quaternion Bottom = Quaternion.Euler(0, 0, -90);
    private static readonly Quaternion TopRight = Quaternion.Euler(0, 0, 135);

    private static readonly Quaternion TopLeft = Quaternion.Euler(0, 0, 45);
    private static readonly Quaternion BottomRight = Quaternion.Euler(0, 0, -135);
    private static readonly Quaternion BottomLeft = Quaternion.Euler(0, 0, -45);

    /**
     * Sync with atlasses
     */
    private static readonly string[] Sprites =
        {"tile_01", "tile_02", "tile_03", "tile_04", "tile_05", "tile_06", "tile_07", "bonus_frame"};

    private bool _started;


    private void Awake()
    {
        _tr = transform;
        Arrow.enabled = false;
        BonusSprite.enabled = false;
        BonusCountLbl.enabled = false;
        Aura.enabled = false;
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    /**
     * Left-most, Right-most
     */
    public int X { get; set; }

    public void ForceY(int y, int takenCount)
    {
        Y = y;
        // With takenCount 2 and Y 0 the local y is 200 + 2*78 = 356.
        _tr.localPosition = new Vector3(X*78, LOW_MOST_NEW + (takenCount - Y)*78, -1);
    }

    public void SetYAndAnimate(int y, int takenCount)
    {
        var oldY = Y;
        Y = y;
        var count = Mathf.Abs(Y - oldY);
        // A taken or started tile is being replaced, so it restarts above the board instead of
        // sliding from its old cell.
        if (Taken || Started)
        {
            if (Taken && MineGameController.I != null)
            {
                var fxTile = (TileColor) _color;
                // Colours below BONUS get a particle effect at the old cell, while a BONUS tile
                // gets the bonus effect.
                if (fxTile < TileColor.BONUS)
                    MineGameController.I.PlayParticleFx((TileColor) _color, X, oldY);
                else
                    MineGameController.I.PlayBonusFx(this, X);
                if (_bonusType != null) BumpBonusChan();
            }

            Taken = false;
            Started = false;
            _tr.localPosition = new Vector3(X*78, LOW_MOST_NEW + (takenCount - Y)*78, -1);
            // The fall now starts from the stack above the board, so its length depends on
            // takenCount rather than on the change in Y.
            count = takenCount + 1;
        }

        if (count > 0)
        {
            // For a move from Y 2 to 5, count is 3, the tween lasts 3/9 s after the 1/9 s delay,
            // and input stays locked until now plus 4/9 s.
            var tickTime = TICK*count;
            BumpLockInputTimer(Time.realtimeSinceStartup + tickTime + DELAY);
            var cfg = new TweenConfig().localPosition(new Vector3(X*78, -Y*78, -1)).setDelay(DELAY);
            // Removes any tween still running on this tile, so the new target takes over from it.
            Go.killAllTweensWithTarget(_tr);
            Go.to(_tr, tickTime, cfg);
        }
    }

    /// <summary>
    /// Adds BonusCount to this bonus type's total in the channel's dictionary and publishes the
    /// same dictionary again. It also counts one pickup under the (type, count) pair, where a
    /// missing key starts at 0. The bonus is then cleared so it is credited only once.
    /// </summary>
    private void BumpBonusChan()
    {
        var minings = MineGameController.MineBonusChan.CurrentValue;
        int amnt;
        minings.TryGetValue(_bonusType, out amnt);
        minings[_bonusType] = amnt + BonusCount;
        MineGameController.MineBonusChan.OnNext(minings);
        var k = Tuple.Create(_bonusType.Item1, BonusCount);
        int pickups;
        MineGameController.MinePickups.TryGetValue(k, out pickups);
        MineGameController.MinePickups[k] = pickups + 1;

        //clear
        _bonusCount = 0;
        _bonusType = null;
    }

    private static void BumpLockInputTimer(float lockTime)
    {
        // Max keeps the latest end time when several tiles move at once.
        MineGameController.LockInputTimer = Mathf.Max(MineGameController.LockInputTimer, lockTime);
    }

    public Vector3 LocPosition
    {
        get { return _tr.localPosition; }
    }

    /**
     * Vertical
     */
    public int Y { get; private set; }

    public int Color
    {
        get { return _color; }
        set
        {
            _color = value;
            ColorSprite.spriteName = Sprites[_color];
            Aura.enabled = false;
            // Only a BONUS tile shows the bonus icon and label. Any other colour drops its bonus
            // data, so BonusType and BonusCount must be set after Color.
            var isBonus = _color == (int) TileColor.BONUS;
            BonusSprite.enabled = isBonus;
            BonusCountLbl.enabled = isBonus;
            if (!isBonus)
            {
                _bonusCount = 0;
                _bonusType = null;
            }
        }
    }

    public Tuple<ServerData.Item.TypeE> BonusType
    {
        get { return _bonusType; }
        set
        {
            _bonusType = value;
            // Reads Item1, so this setter expects a non-null value.
            BonusSprite.spriteName = ItemTypeToIcons.TypeToIcoName_64x68(_bonusType.Item1);
        }
    }

    public int BonusCount
    {
        // Read only inside BumpBonusChan.
        private get { return _bonusCount; }
        set
        {
            _bonusCount = value;
            BonusCountLbl.text = "" + _bonusCount;
        }
    }

    public bool Taken
    {
        get { return _taken; }
        set
        {
            _taken = value;
            // Taken and Started share the aura, so clearing either one hides it.
            Aura.enabled = value;
        }
    }

    public bool Check { get; set; }

    public bool Started
    {
        get { return _started; }
        set
        {
            _started = value;
            Aura.enabled = value;
        }
    }

    /// <summary>
    /// dx and dy are this tile's offset from the target cell. The same cell hides the arrow, and an
    /// offset beyond one cell leaves it shown with its previous rotation.
    /// </summary>
    public void ShowArrowTo(int x, int y)
    {
        var dx = X - x;
        var dy = Y - y;
        Arrow.enabled = dx != 0 || dy != 0;
        switch (dx)
        {
            case -1:
                switch (dy)
                {
                    case -1:
                        ArrowPivot.localRotation = BottomLeft;
                        break;
                    case 0:
                        ArrowPivot.localRotation = Left;
                        break;
                    case 1:
                        ArrowPivot.localRotation = TopLeft;
                        break;
                }
                break;
            case 0:
                switch (dy)
                {
                    case -1:
                        ArrowPivot.localRotation = Bottom;
                        break;
                    case 1:
                        ArrowPivot.localRotation = Top;
                        break;
                }
                break;
            case 1:
                switch (dy)
                {
                    case -1:
                        ArrowPivot.localRotation = BottomRight;
                        break;
                    case 0:
                        ArrowPivot.localRotation = Right;
                        break;
                    case 1:
                        ArrowPivot.localRotation = TopRight;
                        break;
                }
                break;
        }
    }

    public void HideArrow()
    {
        Arrow.enabled = false;
    }
}
