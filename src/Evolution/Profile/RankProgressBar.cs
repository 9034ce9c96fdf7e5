/*
 * Shows the player's rank title, rank icon and a progress bar toward the next rank. It refreshes
 * on Start and whenever the valour stream emits while the component is enabled.
 */
using Evolution;
using System;
using UnityEngine;
using Yarx;

public class RankProgressBar : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public UILabel Title;
    public UITiledSprite Bg;
    public UITiledSprite Fg;
    public UISprite Icon;

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(ModelGame.I.Player.Valour.Subscribe(OnValourChanged));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        Refresh();
    }

    private void Refresh()
    {
        var s = Fg.transform.localScale;
        // The foreground width is the background width times a 0..1 fraction. For example, a
        // background of 200 at 0.25 gives 50.
        s.x = Bg.transform.localScale.x * ModelGame.I.Player.ValourDoneToNextRank01;
        Fg.transform.localScale = s;

        Title.text = ModelGame.I.Player.Rank.Title;
        Icon.spriteName = ModelGame.I.Player.Rank.Icon;
        Icon.MakePixelPerfect();
    }

    private void OnValourChanged(int valour)
    {
        Refresh();
    }
}
