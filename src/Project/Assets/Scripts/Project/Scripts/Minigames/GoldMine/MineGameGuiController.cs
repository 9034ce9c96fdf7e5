/*
 * Holds the mine minigame's HUD labels and, on Awake, pairs each resource entry's type with its
 * bonus-icon transform.
 */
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
    public readonly List<System.Tuple<ServerData.Item.TypeE, Transform>> IndicatorPositions =
        new List<System.Tuple<ServerData.Item.TypeE, Transform>>(8);

    private void Awake()
    {
        // List order follows ResEntries, and a type that appears twice is added twice.
        foreach (var r in ResEntries) IndicatorPositions.Add(System.Tuple.Create(r.ResourceType, r.BonusIco.transform));
    }
}
