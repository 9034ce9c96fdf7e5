/*
 * Lists ordeals that are opened but not completed. Each time the window is enabled it rebuilds its
 * rows from the ordeal model: existing grid children are reused by index and leftovers are
 * destroyed. Each row shows the ordeal's accepted or active state, highlights while pressed and
 * opens the ordeal window on click. While enabled, the window listens for finished GUI switches
 * and runs the first-enter dialog tutorial check when the list is the current GUI.
 */
using System;
using Evolution.Client;
using Evolution.GameModel.Ordeals;
using UnityEngine;
using Yarx;
using ColorsNames = Assets.Plugins.GameModel.Constants.ColorsNames;


/// <summary>
/// One row of the list; Awake stores the icon's starting scale so that every Init stretches the
/// sprite to that size, also when the row object is reused.
/// </summary>
public class OrdealEntry : MonoBehaviour
{
    private Ordeal _ordeal;

    public OrdealListWindow Owner { get; private set; }
    public UISprite Icon, IconFrame, StateFrame, IconComplete;
    public UILabel TitleLabel, IterLabel;
    public UISprite SelSprite;
    private Vector2 _iconSize;

    void Awake()
    {
        _iconSize = Icon.transform.localScale;
    }

    public void Init(OrdealListWindow owner, Ordeal ordeal)
    {
        Owner = owner;
        _ordeal = ordeal;

        Utils.SetSprite(Icon, "NotFound");
        Utils.StretchSprite(Icon, _iconSize, false, false, false);
        TitleLabel.text = ordeal.Title;

        // Not accepted shows "New" in gray with the quest frame, accepted and active shows the
        // active phrase in green, and anything else blanks the state label.
        if (!ordeal.IsAccepted)
        {
            StateFrame.enabled = true;
            Utils.SetSprite(StateFrame, "QuestButton");
            IconComplete.enabled = false;
            IterLabel.enabled = true;
            IterLabel.text = "New";
            IterLabel.SetNamedColor(ColorsNames.ButtonGrayText);
        }
        else if (ordeal.IsActive)
        {
            StateFrame.enabled = false;
            IconComplete.enabled = false;
            IterLabel.text = ModelGame.I.ServerData.GetPhrase("OrdealActive");
            IterLabel.SetNamedColor(ColorsNames.ButtonGreenText);
        }
        else
        {
            StateFrame.enabled = false;
            IconComplete.enabled = false;
            IterLabel.text = string.Empty;
        }


        // Rows always start unselected, which also clears a highlight left on a reused row.
        SelSprite.enabled = false;
        IconFrame.enabled = false;
    }

    /// <summary>
    /// Press-and-hold highlight: down selects and up deselects, while the click opens the ordeal.
    /// </summary>
    void Select(bool select)
    {
        SelSprite.enabled = select;
        IconFrame.enabled = select;
        
        Utils.SetSprite(IconFrame, select ? "cross_hair_frame_boss" : "GrayClass");

        TitleLabel.SetNamedColor(select ? ColorsNames.TextBlue : ColorsNames.HeaderDark);
    }

    void OnItemDown(GameObject sender)
    {
        Select(true);
    }

    void OnItemUp(GameObject sender)
    {
        Select(false);
    }

    void OnItemClick(GameObject sender)
    {
        // Goes through the single-ordeal Show, so the ordeal is accepted, the GUI is switched
        // rather than pushed, closing returns to the list and aim animations are skipped.
        OrdealWindow.Show(_ordeal, true, true, true);
    }
}

public class OrdealListWindow : MonoBehaviour
{
    public UIGrid OrdealGrid;
    public UIDraggablePanel OrdealPanel;
    public UILabel HeaderLabel;    
    public GameObject OrdealEntry;

    private CompositeDisposable _subscriptions;

    public ModelOrdeals Model { get { return ModelGame.I.Ordeals; } }

    void OnEnable()
    {
        Invalidate();    

        // Created after Invalidate and disposed in OnDisable, so each enable/disable cycle owns
        // one subscription set.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
    }

    void OnGUIFinishSwitch(GUIFinishSwitch msg)
    {
        if (GUIController.I.CurrentGUI == GUIType.OrdealList)
        {
            ModelGame.I.Dialogs.CheckDialogsTutorialFirstEnterToOrdeals();
        }
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    OrdealEntry AddEntry(int index, Ordeal ordeal)
    {
        // Reuses the grid child at this index if there is one, otherwise instantiates the prefab
        // under the grid; callers fill indices 0 to n-1 in order.
        var entryObj = index >= OrdealGrid.transform.childCount ? null : OrdealGrid.transform.GetChild(index);
        if (entryObj == null)
            entryObj = Utils.MakeGameObj(OrdealEntry, OrdealGrid.transform, string.Empty).transform;
        var entry = entryObj.GetComponent<OrdealEntry>();
        entry.Init(this, ordeal);
        return entry;
    }

    void UpdateEntryList()
    {
        int curIndex = 0;
        for (int i = 0; i < Model.Ordeals.Count; i++)
        {
            var ordeal = Model.Ordeals[i];
            if (!ordeal.IsOpened || ordeal.IsCompleted)
                continue;
            // Names descend with the model index: model index 0 gives "ordeal_00999999" and model
            // index 5 gives "ordeal_00999994".
            AddEntry(curIndex++, ordeal).name = Utils.F("ordeal_{0:D8}", 999999 - i);
        }

        //destroy extra entrys
        int currentCount = OrdealGrid.transform.childCount;
        // Children past the last filled index are left over from a longer earlier list; for
        // example, 7 children and 4 shown ordeals destroys indices 4 to 6.
        if (curIndex < currentCount)
        {
            for (int i = curIndex; i < currentCount; i++)
            {
                var obj = OrdealGrid.transform.GetChild(i).gameObject;
                obj.SetActive(false); //set not active to destroy at the end of frame
                Destroy(obj);
            }
        }

        // Re-lays out the grid after the rows change, then resets the scroll position.
        OrdealGrid.Reposition();
        OrdealPanel.ResetPosition();
    }

    void Invalidate()
    {
        UpdateEntryList();
        HeaderLabel.text = ModelGame.I.ServerData.GetPhrase("OrdealHeader");
    }

    public static void Show()
    {

        // Calls NewsAccepted on the ordeal model before pushing the list on top of the current
        // GUI.
        ModelGame.I.Ordeals.NewsAccepted();        
        GUIController.I.Push(GUIType.OrdealList, false);
    }
}
