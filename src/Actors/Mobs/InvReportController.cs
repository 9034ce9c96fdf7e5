/*
 * Fills a fixed table of five damage types, one row per DmgType. For each type, the row in Lines
 * at the same index gets an icon, a damage-name phrase and two effect phrases. Icons and Damages
 * are indexed by (int)DmgType and Effects by (int)Effect, so the array order must match the enum
 * order, and Lines needs at least five rows.
 */
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class InvReportController : MonoBehaviour
{
    /// <summary>
    /// Parallel to Damages; index 0 is Common and index 4 is Explosion.
    /// </summary>
    private static readonly string[] Icons = { "ico_bullet_39", "ico_energy_39", "ico_corrosion_39", "ico_fire_39", "ico_explosion_39" };
    private static readonly string[] Damages = { "Damage_Common", "Damage_Energy", "Damage_Corrosion", "Damage_Fire", "Damage_Explosion" };
    public enum DmgType : int
    {
        Common,
        Energy,
        Corrosion,
        Fire,
        Explosion
    }
    private static readonly string[] Effects = { "Effect_None", "Effect_Weak", "Effect_Common", "Effect_Strong" };
    public enum Effect : int
    {
        None,
        Weak,
        Common,
        Strong
    }
    private CompositeDisposable _subscriptions;
    public UILabel Banner;
    public UILabel BannerLine2;
    public InvReportLine[] Lines;
    private void Start()
    {
        Banner.text = ModelGame.I.ServerData.GetPhrase("Memo_Damage_Weakness");
        BannerLine2.text = ModelGame.I.ServerData.GetPhrase("Memo_Damage_Weakness_Line2");
        // Runs from 0 through (int)Explosion inclusive, so every DmgType value is visited once.
        for (var dtype = 0; dtype < (int) DmgType.Explosion + 1; ++dtype)
        {
            // Effect pairs are fixed here. For example, Fire writes the Strong phrase in column 2
            // and the None phrase in column 3.
            switch ((DmgType)dtype)
            {
                case DmgType.Common:
                    SetupLine((DmgType)dtype, Effect.Common, Effect.None);
                    break;
                case DmgType.Energy:
                    SetupLine((DmgType)dtype, Effect.Common, Effect.Weak);
                    break;
                case DmgType.Corrosion:
                    SetupLine((DmgType)dtype, Effect.Common, Effect.Strong);
                    break;
                case DmgType.Fire:
                    SetupLine((DmgType)dtype, Effect.Strong, Effect.None);
                    break;
                case DmgType.Explosion:
                    SetupLine((DmgType)dtype, Effect.Common, Effect.Common);
                    break;
            }
        }
    }
    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    /// <summary>
    /// The damage type's integer value picks the row, the icon and the name phrase. The two effects
    /// pick phrases for columns 2 and 3.
    /// </summary>
    private void SetupLine(DmgType dtype, Effect flesh, Effect armor)
    {
        var i = (int)dtype;
        var line = Lines[i];
        line.Icon.spriteName = Icons[i];
        // Resizes the sprite to the newly assigned image.
        line.Icon.MakePixelPerfect();
        line.Col01.text = ModelGame.I.ServerData.GetPhrase(Damages[i]);
        line.Col02.text = ModelGame.I.ServerData.GetPhrase(Effects[(int)flesh]);
        line.Col03.text = ModelGame.I.ServerData.GetPhrase(Effects[(int)armor]);
    }
}
