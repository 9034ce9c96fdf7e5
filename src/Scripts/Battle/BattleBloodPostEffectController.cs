/*
 * Shows full-screen blood overlays in battle: two mirrored side sprites whose image follows a
 * health fraction against server percentage thresholds, and a crit flash whose alpha follows a
 * curve. Start sizes the sprites to the screen, sets the static instance and hides them all; other
 * code calls SetHealth01 and Crit through I, and Update fades the flash.
 */
using UnityEngine;

public class BattleBloodPostEffectController : MonoBehaviour
{
    public UISprite LeftSprite;
    public UISprite RightSprite;

    public AnimationCurve AnimAlphaCrit;
    public UISprite CritSprite;
    /// <summary>
    /// Seconds since the last Crit; once it reaches the curve's last key time, Update leaves the
    /// crit sprite alone.
    /// </summary>
    private float _timerCrit;

    public static BattleBloodPostEffectController I { get; private set; }

    private void HideSprites()
    {
        LeftSprite.enabled = false;
        RightSprite.enabled = false;
        CritSprite.enabled = false;
    }

    // Use this for initialization
    private void Start ()
	{
        I = this;

	    var scale = LeftSprite.transform.localScale;
        scale.x = UICamera.HalfScreenWidth2D; 
        scale.y = UICamera.ScreenHeight2D;
        LeftSprite.transform.localScale = scale;
        // Negating x mirrors the right sprite, so the same half-screen image faces the other way.
        scale.x = -scale.x;
        RightSprite.transform.localScale = scale;

        CritSprite.transform.localScale = new Vector3(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D, 1);

	    HideSprites();
	}
	
    private void OnDestroy()
    {
        I = null;
    }

	// Update is called once per frame
	private void Update ()
	{
	    // The curve needs at least one key, since length - 1 is used as an index.
	    if (_timerCrit < AnimAlphaCrit[AnimAlphaCrit.length - 1].time)
	    {
	        _timerCrit += Time.deltaTime;
	        if (_timerCrit >= AnimAlphaCrit[AnimAlphaCrit.length - 1].time)
	        {
	            CritSprite.enabled = false;
	        }
	        else
	        {
	            var alpha = AnimAlphaCrit.Evaluate(_timerCrit);
	            CritSprite.alpha = alpha;
	        }
	    }
	}

    public void SetHealth01(float hp)
    {
        if (GameModelDebugButtons.DoNotShowBlood)
        {
            HideSprites();
            return;
        }

        // Thresholds are percentages and the first match wins, checked 03 first: with 03 at 25, hp
        // 0.2 gives 0.2 <= 0.25 and shows blood_03.
        if (hp <= ModelGame.I.ServerData.SettingsBattle.BloodTreshold03 / 100f)
        {
            LeftSprite.spriteName = "blood_03";
            RightSprite.spriteName = "blood_03";
            LeftSprite.enabled = true;
            RightSprite.enabled = true;
        }
        else if (hp <= ModelGame.I.ServerData.SettingsBattle.BloodTreshold02 / 100f)
        {
            LeftSprite.spriteName = "blood_02";
            RightSprite.spriteName = "blood_02";
            LeftSprite.enabled = true;
            RightSprite.enabled = true;
        }
        else if (hp <= ModelGame.I.ServerData.SettingsBattle.BloodTreshold01 / 100f)
        {
            LeftSprite.spriteName = "blood_01";
            RightSprite.spriteName = "blood_01";
            LeftSprite.enabled = true;
            RightSprite.enabled = true;
        }
        else
        {
            LeftSprite.enabled = false;
            RightSprite.enabled = false;
        }
    }

    public void Crit()
    {
        if (GameModelDebugButtons.DoNotShowBlood)
        {
            HideSprites();
            return;
        }

        // A crit during a running fade restarts it from the curve's start.
        _timerCrit = 0;
        CritSprite.enabled = true;
    }
}
