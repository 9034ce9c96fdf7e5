/*
 * Shows the speaker portrait for one dialog side. Init picks the atlas and sprite for an NPC and
 * sets the name, rank, evil light and background; Update slides the splash sprite in over
 * SplashTime seconds of real time. Each instance registers itself in Awake as the static Left or
 * Right by its Side, so the last one awakened on a side wins. The splash plays only when forced or
 * when Init changed the displayed name.
 */
using System.Linq;
using Evolution.Util;
using UnityEngine;

public class NpcController : MonoBehaviour {
    private const float SplashTime = 0.3f;
    private const float SplashStartX = 284;
    private const float SplashFinishX = -65;
    public UIAtlas[] Atlases;
    public Transform Root;
    public GUIController.DialogSide Side;
    public UILabel Rank;
    public UILabel Name;
    public UISprite Icon, RedLight;
    public Transform IconRoot;
    public UISlicedSprite Splash;
    public UISprite Bg;
    
    private float _startTime;
    private bool _splashStarted, _forcedSplash;
    private bool _isNewNpc;

    private void Awake() {
        if (Side == GUIController.DialogSide.Left) Left = this;
        else if (Side == GUIController.DialogSide.Right) Right = this;
    }

    public void Init(ServerData.Npc npc, bool isWithQuestions = false) {
        if (npc != null) {
            // Takes the first atlas that is either named after the image plus Atlas or holds a
            // sprite with exactly that name; null when none matches.
            Icon.atlas = Atlases.FirstOrDefault(a => a.name == npc.Image + "Atlas" || a.spriteList.Any(sprite => sprite.name == npc.Image));
            Utils.SetSprite(Icon, npc.Image);
            string title = string.Empty;
            // Player portraits show the player's own user name instead of the NPC title.
            if (Icon.spriteName.Contains("Player") || Icon.spriteName.Contains("CommandorSet")) {
                title = ModelGame.I.Player.UserName;
            } else {
                title = npc.Title;
            }
            Icon.MakePixelPerfect();
            
            // Compared before the label is overwritten, so repeated Init calls for the same
            // speaker leave _isNewNpc false and the unforced splash does not play.
            _isNewNpc = Name.text != title;
            Name.text = title;
            Rank.text = npc.Rank;
            if (RedLight) NguiUtil.ShowWidget(RedLight.gameObject, npc.IsEvil);
            if (isWithQuestions) Bg.spriteName = "npcBgOrange";
            else Bg.spriteName = "npcBg";
        } else {
            Debug.LogWarning("NPC IS NULL");
        }
        _startTime = Time.realtimeSinceStartup;
    }

    public void Init(string picName, bool isWithQuestions = false) {
        // Takes the first NPC whose Image matches; with no match nothing is initialized.
        foreach (var npcKvp in ModelGame.I.ServerData.Npcs) {
            if (npcKvp.Value.Image == picName) {
                Init(npcKvp.Value, isWithQuestions);
                break;
            }
        }
    }

    public static NpcController Left { get; private set; }
    public static NpcController Right { get; private set; }

    public void StartSplash(bool forced) {
        _splashStarted = true;
        _forcedSplash = forced;
        _startTime = Time.realtimeSinceStartup;
    }
    
    public void Update() {
        if (_forcedSplash || (_splashStarted && _isNewNpc)) {
            var time = Time.realtimeSinceStartup - _startTime;
            if (time <= SplashTime) {
                // Example: 0.15 s after the start alphaK is 0.5, so x = 284 + (-65 - 284) * 0.5 =
                // 109.5.
                var alphaK = time / SplashTime;

                var temp = Splash.transform.localPosition;
                temp.x = Mathf.Lerp(SplashStartX, SplashFinishX, alphaK);
                Splash.transform.localPosition = temp;
            } else {
                _splashStarted = false;
            }
        }
    }
}
