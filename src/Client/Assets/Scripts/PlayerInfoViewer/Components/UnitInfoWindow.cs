/*
 * Keeps a world-anchored info popup over a unit on screen and fills it with either unit stats,
 * tech bonuses or an item's skill list. Init supplies the unit, and SetTargetBone (also called by
 * SetWeaponInfo) names the bone to follow and marks the lookup dirty. Each LateUpdate retries
 * FindBone while dirty, then projects the bone into centred UI coordinates, places the frame a
 * fixed pointer height below or above it, stretches and mirrors the pointer sprite, and eases
 * position and alpha toward their targets. The Set*Info methods only write label text and icon
 * layout; placement comes from LateUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Yarx;
using System;
using ServerData;
using Assets.Plugins.GameModel;
using UnityEngine;
using Evolution.GameModel;

public class UnitInfoWindow : MonoBehaviour
{
    /// <summary>
    /// Pointer length in UI units between the bone's screen point and the frame edge; the rank icon
    /// width also uses it.
    /// </summary>
    private const float DEFAULT_POINTER_HEIGHT = 25f;

    /// <summary>
    /// True while a bone lookup is pending; LateUpdate keeps calling FindBone every frame until a
    /// bone is found.
    /// </summary>
    private bool _isDirty;
    private Transform _targetBone;
    private string _boneName;
    /// <summary>
    /// Positive pointer x-scale cached in Start; LateUpdate writes it as +/- to mirror the arrow
    /// left or right.
    /// </summary>
    private float _windowPointerWidth;
    private float _windowY;
    /// <summary>
    /// Last smoothed window position; starts at the origin, so the window eases in from screen
    /// centre on its first frames.
    /// </summary>
    private Vector3 _prevPoint;
    private float _targetAlpha = 1f;
    private UIWidget[] _widgets;
    private UnitController _unit;

    public UISprite Pointer;
    public UISlicedSprite WindowFrame;
    public UILabel Name;
    public UISprite RankIcon;
    public UISprite FlagIcon;
    public ItemDescriptionController ItemDescController;
    public UISprite Armored;
    /// <summary>
    /// When true the frame sits above the target point with the pointer hanging down from it;
    /// otherwise the frame sits below.
    /// </summary>
    public bool IsInverted;

    void Start()
    {
        // Read before LateUpdate first flips the sign of the pointer's x-scale.
        _windowPointerWidth = Pointer.transform.localScale.x;
        // Cached once, so widgets added under this object later are not faded.
        _widgets = GetComponentsInChildren<UIWidget>();
    }

    void LateUpdate()
    {
        if (_isDirty)
        {
            FindBone();
        }

        // No bone yet (no unit, no playing animation, or name not found): stay dirty so the next
        // frame retries, and leave the window where it is.
        if (_targetBone == null)
        {
            _isDirty = true;
            return;
        }

        _isDirty = false;

        Vector3 point = _targetBone.position;
        // Converts the bone's screen position to coordinates centred on the camera view, then
        // scales them into UI units to match the window's local space.
        Vector3 resolution = CameraController.I.SingleCamera.WorldToScreenPoint(point) - 
                             new Vector3(CameraController.I.SingleCamera.pixelRect.width / 2f,
                                         CameraController.I.SingleCamera.pixelRect.height / 2f,
                                         0);
        resolution *= UICamera.Scale;

        Vector3 pointerScale = Pointer.transform.localScale;
        Vector3 pointerPos = Pointer.transform.localPosition;
        float defArrowOffset = -10;
        // The arrow is mirrored for points right of x = -10 so it leans toward the frame; the
        // slight negative threshold biases the switch left of centre.
        if (resolution.x > defArrowOffset)
        {
            pointerScale.x = -_windowPointerWidth;
        }
        else
        {
            pointerScale.x = _windowPointerWidth;
        }

        if (IsInverted)
        {
            // Inverted example: frame height 40 and bone y 100 give window y 165; the pointer's
            // y-scale is (165-40)-100 = 25, anchored just inside the frame's bottom edge.
            _windowY = resolution.y + DEFAULT_POINTER_HEIGHT + WindowFrame.transform.localScale.y;
            pointerScale.y = (_windowY - WindowFrame.transform.localScale.y) - resolution.y;
            pointerPos.y = -WindowFrame.transform.localScale.y + 2;
        }
        else
        {
            // Normal example: bone y 100 gives window y 75 and a pointer y-scale of -25, so the
            // sprite extends upward from the frame to the bone.
            _windowY = resolution.y - DEFAULT_POINTER_HEIGHT;
            pointerScale.y = (_windowY) - resolution.y;
            pointerPos.y = -1;
        }
        resolution.y = _windowY;

        // Frame-rate scaled easing: at 60 fps the window moves about 0.117 of the remaining
        // distance each frame.
        Vector3 finalPoint = Vector3.Lerp(_prevPoint, resolution, 7f * Time.deltaTime);
        _prevPoint = finalPoint;

        // Rounded to whole units so the UI text is not drawn at half-pixel offsets; z is kept from
        // the current transform.
        transform.localPosition = new Vector3(Mathf.Round(finalPoint.x), Mathf.Round(finalPoint.y), transform.localPosition.z);
        Pointer.transform.localPosition = pointerPos;
        Pointer.transform.localScale = pointerScale;

        if (CameraOrbitController.I != null)
        {
            // The window fades out while the orbit camera is dragged or settling after a drag, and
            // fades back in otherwise or when no orbit controller exists.
            if (CameraOrbitController.I.CurrentState == CameraOrbitController.CameraOrbitState.WaitAfterDrag ||
	            CameraOrbitController.I.CurrentState == CameraOrbitController.CameraOrbitState.Drag)
            {
                _targetAlpha = 0f;
            }
            else
            {
                _targetAlpha = 1;
            }
        }
        else
        {
            _targetAlpha = 1;
        }

        if (_widgets != null && _widgets.Length > 0)
        {
            // The first widget's alpha is the shared current value; every widget is then set to
            // the same eased alpha so they fade together.
            float alpha = _widgets[0].color.a;

            alpha = Mathf.Lerp(alpha, _targetAlpha, 7f * Time.deltaTime);

            foreach (var widget in _widgets)
            {
                var color = widget.color;
                color.a = alpha;
                widget.color = color;
            }
        }
    }

    /// <summary>
    /// Clears the current bone so LateUpdate stops tracking it and looks the new name up on its
    /// next run.
    /// </summary>
    public void SetTargetBone(string boneName)
    {
        _isDirty = true;
        _boneName = boneName;
        _targetBone = null;
    }

    /// <summary>
    /// Searches only after the unit's animation has advanced at least one frame in some state, so
    /// the bone is located once the animated hierarchy is running; otherwise it returns and the
    /// caller retries.
    /// </summary>
    private void FindBone()
    {
        if (_unit == null) return;

        Animation animation = _unit.GetComponentInChildren<Animation>();

        if (animation == null) return;

        bool found = false;
        
        foreach (AnimationState state in animation)
        {
            if (state.time >= Time.deltaTime)
            {
                found = true;
                break;
            }
        }

        if (!found) return;

        _targetBone = Utils.FindChildByName(_unit.transform, _boneName);

        if (_targetBone != null)
        {
            Vector3 pos = GUIController.I.UICamera.WorldToScreenPoint(_targetBone.position);
            _windowY = pos.y;
        }
    }

    /// <summary>
    /// Must be called before a bone can be found; FindBone returns immediately while the unit is
    /// null.
    /// </summary>
    public void Init(UnitController unit)
    {
        _unit = unit;
    }

    /// <summary>
    /// With playerInfoOrTechInfo true, shows health, damage and name with a flag (players and
    /// captains) or a rank icon (others); with false, shows the tech-window title and three
    /// analytics-center bonus rows. A null unit leaves the window unchanged.
    /// </summary>
    public void SetUnitInfo(ModelUnit unit, bool playerInfoOrTechInfo)
    {
        if (unit != null)
        {
            // Hidden first so a reused window drops the previous unit's badge; the immortal badge
            // takes precedence over the armoured shield.
            Armored.enabled = false;

            if (playerInfoOrTechInfo)
            {
                if (unit.IsImmortalPlayer)
                {
                    Utils.SetSprite(Armored, "immortal_icon_ok", true);
                    Armored.enabled = true;
                }
                else
                {
                    if (unit.IsArmored)
                    {
                        Utils.SetSprite(Armored, "target_squad_shield", true);
                        Armored.enabled = true;
                    }
                }

                ItemDescController.Lines[0].Col01.text = ModelGame.I.ServerData.GetPhrase("ProfileSummaryHealth");
                ItemDescController.Lines[1].Col01.text = ModelGame.I.ServerData.GetPhrase("ProfileSummaryDamage");
                ItemDescController.Lines[2].Col01.text = ModelGame.I.ServerData.GetPhrase("ProfileSummaryMaxAmmo");

                ItemDescController.Lines[0].Col02.text = Utils.F("{0}{1}", Assets.Plugins.GameModel.Constants.IconLife, unit.MaxHealth.CurrentValue);
                ItemDescController.Lines[1].Col02.text = SquadItemController.GetDamage(unit);

                ItemDescController.Lines[0].ShowOrHide(true);
                ItemDescController.Lines[1].ShowOrHide(true);
                if (unit.Role == ModelUnit.RoleE.Player ||
                    unit.InGroupType == ServerData.UnitInGroup.TypeE.Capitan)
                {
	                ItemDescController.Lines[2].Col02.text = Utils.F("{0}{1}", Assets.Plugins.GameModel.Constants.ClipSymbol,unit.WeaponParams.MaxAmmo);
                }
                // The ammo row is hidden in this mode even when its value text was filled above.
                ItemDescController.Lines[2].ShowOrHide(false);


                if (unit.Role == ModelUnit.RoleE.Player ||
                    unit.InGroupType == ServerData.UnitInGroup.TypeE.Capitan)
                {
                    Name.text = Utils.F("{0} [{1}]", unit.Name, unit.Level.CurrentValue);
                    // Names wider than 195 units are wrapped to that width before the layout below
                    // measures TextWidth.
                    if (Name.TextWidth > 195)
                    {
                        Name.lineWidth = 195;
                        Name.MakePixelPerfect();
                    }

                    FlagIcon.gameObject.SetActive(true);
                    PVPRaitingEntry.SetCountry(FlagIcon, unit.Country, unit.ServerUid, unit.FlagId);

                    // Centres flag plus name as one group around x = 0. Example: text width 100,
                    // flag width 20 gives total 123, half 61.5, flag centre -51.5, name centre
                    // -61.5+20+3+50 = 11.5, so the group spans -61.5 to 61.5.
                    float padding = 3f;
                    float summWidth = Name.TextWidth + padding + FlagIcon.transform.localScale.x;
                    float halfWidth = summWidth / 2f;

                    Vector3 pos = FlagIcon.transform.localPosition;
                    FlagIcon.transform.localPosition = new Vector3(-halfWidth + FlagIcon.transform.localScale.x / 2f, pos.y, pos.z);

                    pos = Name.transform.localPosition;
                    Name.transform.localPosition = new Vector3(-halfWidth + FlagIcon.transform.localScale.x + padding + Name.TextWidth / 2f, pos.y, pos.z); 

                    RankIcon.gameObject.SetActive(false);
                }
                else
                {
                    Name.text = unit.Name;
                    if (Name.TextWidth > 195)
                    {
                        Name.lineWidth = 195;
                        Name.MakePixelPerfect();
                    }

                    Name.MakePixelPerfect();

                    RankIcon.gameObject.SetActive(true);
                    RankIcon.spriteName = unit.Rank.Icon;
                    // Rank icon forced to 25 wide by 30 high before its width enters the centring
                    // sum, which mirrors the flag layout.
                    RankIcon.transform.localScale = new Vector3(DEFAULT_POINTER_HEIGHT, 30, 1);

                    float padding = 3f;
                    float summWidth = Name.TextWidth + padding + RankIcon.transform.localScale.x;
                    float halfWidth = summWidth / 2f;

                    Vector3 pos = RankIcon.transform.localPosition;
                    RankIcon.transform.localPosition = new Vector3(-halfWidth + RankIcon.transform.localScale.x / 2f, pos.y, pos.z);

                    pos = Name.transform.localPosition;
                    Name.transform.localPosition = new Vector3(-halfWidth + RankIcon.transform.localScale.x + padding + Name.TextWidth / 2f, pos.y, pos.z);

                    FlagIcon.gameObject.SetActive(false);
                }
            }
            else
            {
                FlagIcon.gameObject.SetActive(false);
                RankIcon.gameObject.SetActive(false);

                Name.text = ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowTitle");

                int itemBonus1 = 0;
                int itemBonus2 = 0;
                int itemBonus3 = 0;

                // Each out value is tested only for non-zero: a non-zero bonus shows its item
                // phrase, zero shows the no-data phrase, and the value column is left blank.
                unit.BotPrivateData.GetAnalyticsCenterBonuses(out itemBonus1, out itemBonus2, out itemBonus3);


                ItemDescController.Lines[0].Col01.text = itemBonus1 != 0 ? ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowItem1") : ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowNoData");
                ItemDescController.Lines[1].Col01.text = itemBonus2 != 0 ? ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowItem2") : ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowNoData");
                ItemDescController.Lines[2].Col01.text = itemBonus3 != 0 ? ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowItem3") : ModelGame.I.ServerData.GetPhrase("PlayerInfoTechWindowNoData");


                ItemDescController.Lines[0].Col02.text = string.Empty;
                ItemDescController.Lines[1].Col02.text = string.Empty;
                ItemDescController.Lines[2].Col02.text = string.Empty;

                // Only rows 0 and 1 are shown here; row 2's visibility is left as set by a
                // previous call.
                ItemDescController.Lines[0].ShowOrHide(true);
                ItemDescController.Lines[1].ShowOrHide(true);
            }
        }
    }

    /// <summary>
    /// Tracks the "middle" bone and lists an item's visible skills by Order, excluding bonus-damage
    /// and immunity skills. Weapons hand the whole layout to ItemDescController.SetInfo; armour and
    /// helms reserve an empty first row and fold immunity symbols into armour values.
    /// </summary>
    public void SetWeaponInfo(Assets.Plugins.GameModel.ModelWarehouse.UniqueItem item)
    {
        if (item != null)
        {

            SetTargetBone("middle");
            // Skill entries are paired with their artikul; entries with a null artikul or not
            // marked visible are dropped before sorting.
            var skills = item.Item.Skills.Select(skill => Tuple.Create(skill.GetArtikul(), skill))
                                         .Where(sas => sas.Item1 != null && sas.Item1.Visible && !sas.Item1.IsBonusDamage() && !sas.Item1.IsImmunity()).OrderBy(sas => sas.Item1.Order).ToList();

            Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] bonusDamage = null;
            Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] immunities = null;

            bool isArmor = item.Item.Type == Item.TypeE.Armor || item.Item.Type == Item.TypeE.Helm;
            bool isWeapon = item.Item.Type == Item.TypeE.Weapon;

            if (isWeapon)
            {
                bonusDamage =
                    item.Item.Skills.Select(skill => Tuple.Create(skill.GetArtikul(), skill))
                        .Where(sas => sas.Item1.IsBonusDamage()).ToArray();
                ItemDescController.SetInfo(item);
                return;
            }

            if (isArmor)
            {
                immunities = item.Item.Skills.Select(skill => Tuple.Create(skill.GetArtikul(), skill))
                    .Where(sas => sas.Item1.IsImmunity()).ToArray();
            }

            // The null in slot 0 hides the first line for armour and helms, shifting the skill
            // rows down by one.
            if (isArmor) skills.Insert(0, null);
            // Pads with nulls so indexing below stays in range; skills beyond the number of lines
            // are not shown.
            for (int i = skills.Count; i < ItemDescController.Lines.Length; i++) skills.Add(null);

            for (int i = 0; i < ItemDescController.Lines.Length; i++)
            {
                var line = ItemDescController.Lines[i];
                var desc = GetDescription(skills[i], immunities);

                // Every line is either filled or hidden, so rows left over from a previously shown
                // item do not remain visible.
                line.ShowOrHide(desc != null);

                if (desc == null) continue;

                if (line.Col01 != null) line.Col01.text = desc.Item1;
                if (line.Col02 != null) line.Col02.text = desc.Item2;
            }
        }
    }

    #region SetWeaponInfo

    /// <summary>
    /// Builds (title, value) for one skill line, value being the artikul symbol followed by the
    /// integer value, or 0 when it has none; null input yields null, which hides the line.
    /// </summary>
    private Tuple<string, string> GetDescription(Tuple<ServerData.SkillsArtikul, ServerData.Skill> sas, Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] immunities)
    {
        if (sas == null) return null;

        string valueStr = sas.Item1.GetSymbol() + sas.Item2.GetValueIntNT().GetValueOrDefault();

        if (sas.Item1.IsArmor())
        {
            // Each immunity symbol is prepended in turn, so they end up in reverse order:
            // immunities with symbols X then Y give "YX" before the armour's own symbol and value.
            foreach (var immunity in immunities)
            {
                string symbol = immunity.Item1.GetSymbol();
                valueStr = symbol + valueStr;
            }
        }

        return Tuple.Create(sas.Item1.Title, valueStr);
    }

    /// <summary>
    /// Concatenates symbol and value of every bonus-damage skill into one string; the title is set
    /// only when at least one entry exists, so an empty array yields two empty strings.
    /// </summary>
    private Tuple<string, string> GetBonusDamage(Tuple<ServerData.SkillsArtikul, ServerData.Skill>[] bonusDamage)
    {
        StringBuilder sb = new StringBuilder();

        string title = string.Empty;

        foreach (var sas in bonusDamage)
        {
            title = ModelGame.I.ServerData.GetPhrase("InventoryBonusDamage");
            sb.Append(sas.Item1.GetSymbol() + sas.Item2.GetValueIntNT().GetValueOrDefault());
        }
        return Tuple.Create(title, sb.ToString());
    }

    #endregion
}
