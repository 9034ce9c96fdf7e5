/*
 * Runs the health-restore window. It shows current and maximum health with a progress bar and a
 * countdown, offers a full refill for a price, and offers up to three stimulator packs from the
 * warehouse, used one at a time. OnEnable subscribes to GUI switches and health changes, then
 * calls Init to rebuild the pack slots and button states. OnClick marks a pack as selected, and
 * MedpackRestoreButtonOnClick consumes that pack and calls Init again. OnHealthChange refreshes
 * the labels and the refill price when health changes and on each switch to this window.
 */
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarx;

public class EnergyRestoreWindowController : MonoBehaviour
{
    public UILabel TimeoutLabel;
    public UILabel CountLabel;
    public UILabel OnePriceLabel;
    public UIButton OnePriceButton;
    public UISprite OnePriceButtonSprite;
    public UISlider Progress;
    public UIButton MedpackButton;
    public UILabel MedpackLabel;
    public UISprite MedpackBack;

    /// <summary>
    /// Non-null only between OnEnable and OnDisable, so the null check in OnEnable prevents
    /// subscribing twice.
    /// </summary>
    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Stimulator items sorted by ascending HP gain; indices 0 to 2 map to Pack1 to Pack3 and to
    /// the Loot1Background to Loot3Background objects.
    /// </summary>
    private List<ServerData.Item> _packItems;
    /// <summary>
    /// The slot background currently framed in orange; while it is null,
    /// MedpackRestoreButtonOnClick does nothing.
    /// </summary>
    private GameObject _prevSelectedMedpack;
    private int _selectedPackId = 0;
    public GameObject Pack1;
    public UISprite Pack1Image;
    public UILabel Pack1Label;

    public GameObject Pack2;
    public UISprite Pack2Image;
    public UILabel Pack2Label;

    public GameObject Pack3;
    public UISprite Pack3Image;
    public UILabel Pack3Label;

    public GameObject GridGO;
    public UIGrid Grid;

    private void OnEnable()
    {
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
            _subscriptions.Add(ModelGame.I.Health.Subscribe(OnHealthChange));


            // Clears the highlight left from an earlier opening, so the selection that Init makes
            // starts from plain frames.
            if (_prevSelectedMedpack != null)
            {
                Utils.SetSprite(_prevSelectedMedpack.GetComponent<UISprite>(), "item_frame");
                _prevSelectedMedpack = null;
            }   


            // The label has no HP amount yet; OnClick appends the selected pack's value.
            MedpackLabel.text = ModelGame.I.ServerData.GetPhrase("Restore") + Constants.IconLife;

            Init();
        }
    }

    private void Init()
    {

        // Collects every stimulator and counts the kinds in stock; for example, counts of 2, 0 and
        // 1 give allPacks = 2.
        _packItems = new List<ServerData.Item>();
        int allPacks = 0;
        foreach (var it in ModelGame.I.ServerData.Items)
        {
            if (it.Value.Type == ServerData.Item.TypeE.Stimulator)
            {
                _packItems.Add(it.Value);
                if (ModelGame.I.Warehouse.GetTotalCount(it.Value) > 0)
                {
                    allPacks++;
                }
            }
        }
        // Subtraction comparator, so the pack with the smallest HP gain comes first.
        _packItems.Sort((a, b) => a.GetAddHpValue() - b.GetAddHpValue());

        UISprite[] spr = new UISprite[] {Pack1Image,Pack2Image,Pack3Image};
        UILabel[] lbl = new UILabel[] { Pack1Label, Pack2Label, Pack3Label};
        GameObject[] gm = new GameObject[] {Pack1, Pack2, Pack3};

        // Only the first three stimulators get a slot. A slot is shown when its item is in stock,
        // and slot 0 is also shown with a count of 0 when nothing is in stock.
        for (int i = 0; i < 3; i++)
        {
            ServerData.Item it = i >= _packItems.Count ? null : _packItems[i];
            if (it != null)
            {
                Utils.SetSprite(spr[i], it.Picture.GetIconNameFromGarbage());
                lbl[i].text = ModelGame.I.Warehouse.GetTotalCount(it).ToString();
            }
            gm[i].SetActive(it != null && (ModelGame.I.Warehouse.GetTotalCount(it) > 0 || (i == 0 && allPacks == 0)));
        }

        // The medpack button works only when some pack is in stock and health is below maximum.
        if (allPacks == 0 || ModelGame.I.Health.CurrentValue >= ModelGame.I.MaxHealth.CurrentValue)
        {
            Utils.SetSprite(MedpackBack, "button_gray");
            MedpackLabel.SetNamedColor(Constants.ColorsNames.ButtonGrayText);
            MedpackButton.isEnabled = false;
        }
        else
        {
            Utils.SetSprite(MedpackBack, "button_green");
            MedpackLabel.SetNamedColor(Constants.ColorsNames.ButtonGreenText);
            MedpackButton.isEnabled = true;
        }


        // The refill button depends only on health being below maximum.
        if ((ModelGame.I.Health.CurrentValue) >= ModelGame.I.MaxHealth.CurrentValue)
        {
            OnePriceLabel.SetNamedColor(Constants.ColorsNames.ButtonGrayText);
            OnePriceButton.isEnabled = false;
            Utils.SetSprite(OnePriceButtonSprite, "button_gray");
        }
        else
        {
            OnePriceLabel.SetNamedColor(Constants.ColorsNames.ButtonGreenText);
            OnePriceButton.isEnabled = true;
            Utils.SetSprite(OnePriceButtonSprite, "button_green");
        }

        // Auto-selects the first in-stock pack through OnClick by finding its slot background by
        // name. OnClick ignores null or unmatched senders.
        for (int i = 0; i < _packItems.Count; i++)
        {
            if (ModelGame.I.Warehouse.GetTotalCount(_packItems[i]) > 0)
            {
                OnClick(GameObject.Find("Loot" + (i + 1) + "Background"));
                break;
            }
        }

        // With nothing in stock, slot 0 is still shown, so it counts as one for centring.
        if (allPacks == 0)
        {
            allPacks += 1;
        }
        // Shifts the grid left by half a cell for each in-stock kind beyond the first; with
        // cellWidth 100 and 3 kinds, x = -100.
        GridGO.transform.localPosition = new Vector3(-Grid.cellWidth * 0.5f * (allPacks - 1), GridGO.transform.localPosition.y, GridGO.transform.localPosition.z);
    }

    /// <summary>
    /// Maps a slot background name to a pack index and skips out-of-stock packs. It then moves the
    /// orange frame to that slot and puts the pack's HP gain on the restore label.
    /// </summary>
    public void OnClick(GameObject sender)
    {
        if (sender != null)
        {
            if (sender.name == "Loot3Background" || sender.name == "Loot2Background" || sender.name == "Loot1Background")
            {
                int num = 0;
                switch (sender.name)
                {
                    case "Loot1Background":
                        num = 0;
                        break;
                    case "Loot2Background":
                        num = 1;
                        break;
                    case "Loot3Background":
                        num = 2;
                        break;
                }

                if (_packItems[num] == null)
                {
                    return;
                }

                if (ModelGame.I.Warehouse.GetTotalCount(_packItems[num]) <= 0)
                {
                    return;
                }


                // Resets the previous slot's frame before the new one turns orange.
                if (_prevSelectedMedpack != null && _prevSelectedMedpack.name != sender.name)
                {
                    Utils.SetSprite(_prevSelectedMedpack.GetComponent<UISprite>(), "item_frame");
                }
                _selectedPackId = num;
                _prevSelectedMedpack = sender;
                Utils.SetSprite(sender.GetComponent<UISprite>(), "item_frame_orange");

                MedpackLabel.text = ModelGame.I.ServerData.GetPhrase("Restore") + Constants.IconLife + _packItems[_selectedPackId].GetAddHpValue();
            }
        }
    }

    void OnItemClick(GameObject sender)
    {
        // Shows the stimulator description with a Continue button whose callback does nothing,
        // placed at the clicked object's screen point.
        GUIController.I.ShowMessageBox("StimulatorUsingDesc", "Continue", () => { }, false, GUIController.CalculateScreenPoint(sender));
    }

    void OnDisable()
    {
        // Also nulls the field, so the next OnEnable subscribes again and reruns Init.
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    /// <summary>
    /// Ignores its argument and reads health directly, which lets UpdateData pass null.
    /// </summary>
    void OnHealthChange(IntEx valueEx)
    {
        IntEx val = ModelGame.I.Health.CurrentValue;
        IntEx maxVal = ModelGame.I.MaxHealth.CurrentValue;
        CountLabel.text = val + "/" + maxVal;
        Progress.sliderValue = Utils.Normalize(val, maxVal);

        // Only disables the buttons at full health; Init is what enables them again.
        if (val >= maxVal)
        {
            Utils.SetSprite(MedpackBack, "button_gray");
            MedpackLabel.SetNamedColor(Constants.ColorsNames.ButtonGrayText);
            MedpackButton.isEnabled = false;
            OnePriceLabel.SetNamedColor(Constants.ColorsNames.ButtonGrayText);
            OnePriceButton.isEnabled = false;
            Utils.SetSprite(OnePriceButtonSprite, "button_gray");
        }

        TimeSpan timeLeft = ModelGame.I.RestoreHealthTimeLeft();
        var cost = ModelGame.I.GetTimeCostInTimeOrDiamonds(timeLeft);
        // Uses the time-based cost text when the cost resolves to a MarkerForDaysPrize item with a
        // positive amount. Otherwise the missing health is priced from the first HpRegenPrice
        // entry.
        if (cost.Item1.Type == ServerData.Item.TypeE.MarkerForDaysPrize && cost.Item2 > 0)
        {
            OnePriceLabel.text = ModelGame.I.ServerData.GetPhrase("FillHealth") + ModelGame.I.GetTimeCostInTimeOrDiamondsText(timeLeft);
        }
        else
        {
            var regenPrice = ModelGame.I.ServerData.Settings.HpRegenPrice.FirstOrDefault();
            // The price is per 100 missing HP, rounded up; with 130 HP missing at 4 per 100, 1.3 ×
            // 4 = 5.2 becomes 6.
            int price = Mathf.CeilToInt(((int)ModelGame.I.MaxHealth.CurrentValue - (int)ModelGame.I.Health.CurrentValue) / 100f * regenPrice.Item2);
            OnePriceLabel.text = ModelGame.I.ServerData.GetPhrase("FillHealth") + ResourceCounterController.GetItemIcon(regenPrice.Item1) + price;
        }
    }

    void OnGUISwitch(GUISwitch obj)
    {
        // Refreshes only when this window is the one being switched to.
        if (obj.Next == GUIType.EnergyRestore)
        {
            UpdateData();
        }
    }

    void UpdateData()
    {

        OnHealthChange(null);
    }

    /// <summary>
    /// Rebuilds the countdown every frame and hides it at full health.
    /// </summary>
    void Update()
    {

        if (ModelGame.I.Health.CurrentValue >= ModelGame.I.MaxHealth.CurrentValue)
        {
            TimeoutLabel.enabled = false;
        }
        else
        {
            TimeoutLabel.enabled = true;
            TimeSpan time = ModelGame.I.RestoreHealthTimeLeft();

            // Hours appear only when positive; minutes and seconds always have two digits, so 4
            // minutes 7 seconds shows 04:07.
            TimeoutLabel.text = (time.Hours <= 0 ? string.Empty : time.Hours.ToString("D2")) + time.Minutes.ToString("D2")
                                + ":"
                                + time.Seconds.ToString("D2");
        }
    }
    /// <summary>
    /// The heal sound plays only when BuyAllHealth succeeds, and the window goes back once health
    /// equals maximum.
    /// </summary>
    void FullRestoreButtonOnClick(GameObject sender)
    {
        if (ModelGame.I.BuyAllHealth())
        {
            SoundController.I.PlayWeaponSound(sender, "grenade_heal");
        }

        if (ModelGame.I.MaxHealth.CurrentValue == ModelGame.I.Health.CurrentValue)
        {
            GUIController.I.Back();
        }
    }

    /// <summary>
    /// Needs a selected pack, health below maximum and the pack in stock. It adds the pack's HP,
    /// removes one part of that item from the warehouse, then rebuilds the window through Init.
    /// </summary>
    void MedpackRestoreButtonOnClick(GameObject sender)
    {
        if (_prevSelectedMedpack != null)
        {
            if (_selectedPackId >= 0)
            {
                if (ModelGame.I.Health.CurrentValue < ModelGame.I.MaxHealth.CurrentValue)
                {
                    int curCount = ModelGame.I.Warehouse.GetTotalCount(_packItems[_selectedPackId]);
                    if (curCount > 0)
                    {
                        ModelGame.I.SetHealth(ModelGame.I.Health.CurrentValue + _packItems[_selectedPackId].GetAddHpValue());

                        ModelGame.I.Warehouse.GetUniqueItemById(_packItems[_selectedPackId].Id).AddParts(-1);

                        Init();
                        SoundController.I.PlayWeaponSound(sender, "grenade_heal");
                    }
                }
            }
        }
    }
}
