using System.Collections.Generic;
using UnityEngine;


public class MineGameGuiController : MonoBehaviour
{
    public UILabel Collected;
    public MineGameResourceEntry[] ResEntries;

    public UILabel TimeLeft;

    /**
     * Gui elements for particle fx
     */
    public readonly List<Yarx.Collections.Tuple<ServerData.Item.TypeE, Transform>> IndicatorPositions =
        new List<Yarx.Collections.Tuple<ServerData.Item.TypeE, Transform>>(8);

    private void Awake()
    {
        foreach (var r in ResEntries) IndicatorPositions.Add(Yarx.Collections.Tuple.Create(r.ResourceType, r.BonusIco.transform));
    }
}
