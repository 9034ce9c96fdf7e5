/*
 * Runs the top HUD panel: it shows or hides the valour bar depending on whether an airport exists.
 * It also flies collected-resource icons from a world point to the matching HUD element and then
 * credits them to the player. CollectItem builds a sprite and queues a flight record in a static
 * list. Update moves each record at a fixed speed; once its time passes the duration, it adds the
 * item as a bonus or drop and destroys the sprite. Write and Read persist flights still in
 * progress so their rewards are granted after a reload.
 */
using System;
using Assets.Plugins.Common;
using Evolution;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using System.Collections.Generic;
using Yarx;

public class TopPanelController : MonoBehaviour
{
    /// <summary>
    /// Flight speed in this panel's local units per second; a flight's duration is its distance
    /// divided by this.
    /// </summary>
    private const float cCollectTimeSpeed = 1000;

    public class ResData
    {
        public Item Item;
        public int Amount;
        public bool IsFightOrQuest;
        public bool IsBonus;
    }

    /// <summary>
    /// One in-flight icon. Positions are in this transform's local space, and time counts up from 0
    /// towards duration in seconds.
    /// </summary>
    private class CollectedItem
    {
        public GameObject gameObj;
        public float time;
        public float duration;
        public Vector2 pos;
        public Vector2 target;
        public ResData resData;
    }


    private CompositeDisposable _subscriptions;
    public ResourceDropDownList ResourceDropDown;
    public LocationExpBar ExpBar;
    public LocationMoneyBar MoneyBar;
    public LocationValourBar ValourBar;
    public UISprite PanelBg;
    public UIAtlas resourcesAtlas;


    /// <summary>
    /// Получение инстанса
    /// </summary>
    public static TopPanelController I { get; private set; }

    private void Awake()
    {
        I = this;
    }

    private void OnDestroy()
    {
        I = null;
    }

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
        UpdateValourBar();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void UpdateValourBar()
    {
        bool airportExists = ModelGame.I.GetBuilding(Evolution.GameModel.BuildingType.Airport, true) != null;
        ValourBar.gameObject.SetActive(airportExists);

        Vector3 UIBgScale = PanelBg.transform.localScale;
        // The background is 875 wide when the valour bar is visible and 730 when it is not.
        UIBgScale.x = airportExists ? 875 : 730;
        PanelBg.transform.localScale = UIBgScale;
    }

    private static List<CollectedItem> _collectedItems = new List<CollectedItem>();
    private void Update()
    {
        // выполняем анимацию летящих элементов и удаляем завершившиеся анимации
        _collectedItems.RemoveAll(item =>
                {
                    try
                    {
                        if (item == null) return true;
                        // The test is strictly greater, so an item gets at least one positioned
                        // frame. An item with zero duration is drawn at its start point and
                        // removed on the next frame.
                        if (item.time > item.duration)
                        {
                            if (item.resData != null)
                            {
                                // Bonus items go through AddBonus; other items go through AddDrop,
                                // with the reason chosen by IsFightOrQuest.
                                if (item.resData.IsBonus)
                                    ModelGame.I.Player.AddBonus(item.resData.Item, item.resData.Amount);
                                else
                                    ModelGame.I.Player.AddDrop(item.resData.Item, item.resData.Amount, item.resData.IsFightOrQuest ? UnitExpChanged.ReasonE.ExpAddedFromQuest : UnitExpChanged.ReasonE.ExpAddedFromDrop);
                            }
                            Destroy(item.gameObj);
                            return true;
                        }

                        var itemPos = Vector2.Lerp(item.pos, item.target, item.time / (item.duration == 0 ? 1 : item.duration));
                        Vector3 params3 = new Vector3(itemPos.x, itemPos.y, -300);
                        if (item.gameObj != null)
                            item.gameObj.transform.localPosition = params3;
                        item.time += Time.deltaTime;
                    }
                    catch (Exception e)
                    {
                        Utils.LogNoFrameInfoForce("_collectedItems.RemoveAll", e.MessageAndStacktraceWithInners());
                        // The exception is logged with its full stack and rethrown, so it still
                        // propagates out of RemoveAll.
                        throw;
                    }
                    return false;
            });
    }

    /// <summary>
    /// Ammo, grenades and heal potions fly to the profile button when that panel exists, otherwise
    /// to the resource drop-down. Exp, gold and diamonds fly to their bar icons, stimulators to the
    /// terraforming health icon, and anything else to the drop-down.
    /// </summary>
    Vector3 GetCollectTarget(Item.TypeE type)
    {
        Vector3 target = Vector3.zero;
        switch (type)
        {
            case Item.TypeE.AmmoShotgun:
            case Item.TypeE.AmmoMachinegun:
            case Item.TypeE.AmmoHeavygun:
            case Item.TypeE.Grenade:
            case Item.TypeE.HealPotion:
                if (MapLeftBottomPanelController.I)
                {
                    target = MapLeftBottomPanelController.I.ButtonProfile.transform.position;
                } 
                else
                {
                    target = ResourceDropDown.transform.position;
                }
                break;
            case Item.TypeE.Exp:
                target = ExpBar.Icon.transform.position;
                break;
            case Item.TypeE.Gold:
                target = MoneyBar.MoneyIco.transform.position;
                break;
            case Item.TypeE.Diamond:
                target = MoneyBar.DiamondIco.transform.position;
                break;
            case Item.TypeE.Stimulator:
                target = LocationTerraformingController.I.HealthIco.transform.position;
                break;
            default:
                target = ResourceDropDown.transform.position;
                break;
        }

        // Converts the world target into this transform's local space so it matches the stored
        // start point.
        return transform.worldToLocalMatrix.MultiplyPoint(target);
    }

    void CollectItem(ResData resData, Vector3 pos, GameObject gameObj)
    {
        var i = new CollectedItem();
        i.resData = resData;
        i.gameObj = gameObj;
        i.pos = transform.worldToLocalMatrix.MultiplyPoint(pos);
        i.target = GetCollectTarget(resData.Item.Type);
        i.time = 0;
        // For example, a start of (0,0) and a target of (600,800) are 1000 apart, so the flight
        // lasts 1 s.
        i.duration = (i.target - i.pos).magnitude / cCollectTimeSpeed;
        _collectedItems.Add(i);
    }

    private void OnLocationBuildingEvent(LocationBuildingEvent msg)
    {
        if (msg.Building.BuildingType == Evolution.GameModel.BuildingType.Airport)
        {
            UpdateValourBar();
        }
    }

    public void CollectItem(ResData resData, Vector3 pos)
    {
        GameObject gameObj = Utils.NewGameObj(transform, "collectedItem");
        // The sprite sits on the GUI_01 layer, uses the resources atlas and is stretched to 66 by
        // 66.
        gameObj.layer = LayerMask.NameToLayer("GUI_01");
        UISprite sprite = gameObj.AddComponent<UISprite>();
        sprite.atlas = resourcesAtlas;
        sprite.SetSprite(resData.Item.IconName());
        sprite.StretchSprite(new Vector2(66, 66));
        CollectItem(resData, pos, gameObj);
    }
    public static void Write(JsonSaver save)
    {
        // Only the item id and amount are saved; flight positions and the bonus and quest flags
        // are not.
        JsonSaver json = save.AddList("collectedItems");
        foreach (var i in _collectedItems)
        {
            JsonSaver e = json.AddListElement();
            e.Add("id", i.resData.Item.Id);
            e.Add("amount", i.resData.Amount);
        }
    }

    public static void Read(Dictionary<string, object> json)
    {
        if (json == null) return;
        // Clears pending flights, then credits each saved item at once as a drop with the drop
        // reason; ids not found in server data are skipped.
        _collectedItems.Clear();
        List<object> list = JsonUtils.GetList(json, "collectedItems");
        if (list != null)
        {
            foreach (Dictionary<string, object> el in list)
            {
                int itemId = JsonUtils.JsonGetInt("id", el);
                int resCount = JsonUtils.JsonGetInt("amount", el);

                Item itm = null;
                if (ModelGame.I.ServerData.Items.TryGetValue(itemId, out itm))
                {
                    ModelGame.I.Player.AddDrop(itm, resCount, Evolution.Protocols.Game.UnitExpChanged.ReasonE.ExpAddedFromDrop);

                }
            }
        }
    }
}
