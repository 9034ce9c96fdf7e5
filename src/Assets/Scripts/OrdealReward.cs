/*
 * A reward cell: Awake hides the games-left block, caches the localized "of" word and the block's
 * title, and hides the test-fight button. SetGameCount later shows the block and writes the count
 * against its maximum.
 */
using Evolution.Client;
using UnityEngine;
using Evolution.GameModel.Technologies;

using Evolution.Util;

public class OrdealReward : MonoBehaviour
{
    private const string GAME_COUNT_TITLE = "OfferGamesLeft";
    private const string VALUE_OF = "ValueOf";
    /// <summary>
    /// Puts the localized word in a colored span; for example, 3, "of" and 10 give "3 [B1AD83]of[-]
    /// 10".
    /// </summary>
    private const string COUNT_LABEL_FORMAT = "{0} [B1AD83]{1}[-] {2}";

    public UISprite Sprite, LabelSprite;
    public UILabel Label;
    public Vector2 Size;
    public UILabel Count;
    public UILabel Limit;
    public UILabel Bonus;

    public UISprite GameCountBg;
    public UILabel GameCountTitle;
    public UILabel GameCount;
    public Transform IconRoot;

    public UIButtonMessage TestFightButton;
          
    string _valueOf = "of";

    void Awake()
    {
        HideShowGameCount(false);
        _valueOf = ModelGame.I.ServerData.GetPhrase(VALUE_OF);

        if (GameCountTitle != null)
            GameCountTitle.text = ModelGame.I.ServerData.GetPhrase(GAME_COUNT_TITLE);

        if (TestFightButton != null)
            TestFightButton.gameObject.SetActive(false);
    }

    public void HideShowGameCount(bool show)
    {
        if (IconRoot == null)
            return;

        // Showing the block moves the icon 110 units left to make room; hiding it puts the icon
        // back at the origin.
        IconRoot.localPosition = !show ? Vector3.zero : new Vector3(-110, 0);

        GameCountBg.enabled = show;
        GameCountTitle.enabled = show;
        GameCount.enabled = show;
    }

    public void SetGameCount(int count, int max) 
    {
        HideShowGameCount(true);
        if (GameCount != null)
            GameCount.text = string.Format(COUNT_LABEL_FORMAT, count, _valueOf, max);
    }
}
