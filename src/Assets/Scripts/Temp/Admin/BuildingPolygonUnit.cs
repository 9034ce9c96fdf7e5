/*
 * Shows one unit's 3D model under a UI panel slot, loads that model after a delay and plays its
 * idle or victory animation. Init creates the unit from a prefab under the owner's UnitsRoot. Each
 * frame, Update projects a point below this slot's box collider from the UI camera into the 3D
 * scene camera and moves the unit there. AdjustSize resizes the collider and scales the unit to
 * match the panel height. LoadUnit restarts a coroutine that builds the model; FocusUnit stores
 * the requested animation in _playVictory so that a request made before loading finishes is
 * applied when the load completes.
 */
using System.Collections;
using Assets.Plugins;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.Util;
using ServerData;
using UnityEngine;

public class BuildingPolygonUnit : MonoBehaviour
{
    private const float cUnitHeight = 0.99f;
    private const float cUnitSpace = 40;
    private UnitController _unit;
    private ProfileDraggableContents _contents;
    private BoxCollider _box;
    private bool _playVictory;
    private bool _unitLoaded;

    public ModelUnit Model { get; private set; }
    public BuildingPolygonController Owner { get; private set; }
    public Transform Loader;

    public void Init(BuildingPolygonController owner)
    {
        Owner = owner;
        _contents = GetComponent<ProfileDraggableContents>();
        _contents.SetHorPanel(Owner.HorPanel);
        _box = GetComponent<BoxCollider>();

        var unitPrefab = (GameObject)Resources.Load("Characters/UnitPrefab");
        _unit = Utils.MakeGameObj(unitPrefab, Owner.UnitsRoot).GetComponent<UnitController>();
        _unit.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0));
    }

    private void Update()
    {
        if (_unit)
        {
            // Starts from a point cUnitSpace below the collider's bottom edge, in the collider's
            // local space.
            var pos = new Vector3(0, -_box.size.y / 2 - cUnitSpace, 0);
            pos = _box.transform.localToWorldMatrix.MultiplyPoint(pos);
            // The x coordinate comes from this slot's own world position, so the unit stays
            // horizontally centred on the slot.
            pos.x = transform.position.x;
            // Goes through screen space to turn a UI-camera position into a scene-camera position;
            // z is then flattened to 0.
            pos = GUIController.I.UICamera.WorldToScreenPoint(pos);
            pos = WorldController.I.Scene3dCamera.ScreenToWorldPoint(pos);
            pos.z = 0;
            _unit.transform.position = pos;
        }
    }

    public void AdjustSize(Vector2 size, float panelHeight)
    {
        var s = _box.size;
        s.x = size.x;
        s.y = panelHeight;
        _box.size = s;
        // Scale follows the panel's share of the 2D screen height; for example, panelHeight 360 on
        // a 720-high screen gives (360+40)/720 ≈ 0.556, and dividing by 0.99 gives a scale of
        // about 0.561.
        var koef = (panelHeight + cUnitSpace)/UICamera.ScreenHeight2D;
        _unit.transform.localScale = Vector3.one * (koef / cUnitHeight);
    }

    IEnumerator DoLoadUnit(int index)
    {
        Loader.gameObject.SetActive(true);
        // Delays are staggered by slot index: index 0 waits 0.1 s and index 2 waits 0.3 s, so
        // several slots do not all load in the same frame.
        yield return new WaitForSeconds(0.1f*(index + 1));
        if (_unit.Root)
        {
            // The previous model's root is hidden while the new one builds.
            _unit.Root.gameObject.SetActive(false);
        }
        _unit.InitModelOnly(Model, true, () =>
        {
            _unitLoaded = true;
            // Runs when the model finishes building: it moves the unit to the Unit layer, resets
            // the root's transform and applies the focus state.
            _unit.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Unit"));
            _unit.Root.gameObject.SetActive(true);
            _unit.Root.transform.localPosition = Vector3.zero;
            _unit.Root.transform.localScale = Vector3.one;
            _unit.Root.transform.localRotation = Quaternion.identity;
            // Marks whether this slot is the owner's current unit, which sets _playVictory for the
            // animation call below.
            FocusUnit(Owner.CurrentUnit == this);
            Loader.gameObject.SetActive(false);
            DoFocusUnit(_playVictory);
            CommandsStreams.Main.OnNext(new GUIUnitLoaded(_unit.gameObject));
        });
    }

    private void DoFocusUnit(bool victory)
    {
        if(victory)
        {
            _unit.AnimateVictoryAndIdleInventory();
            _unit.PlayVoice(SoundProfileEntry.EventE.HelloInPolygon);
        }
        else
        {
            _unit.AnimateIdleInventory();
        }
    }

    public void LoadUnit(ModelUnit model, int index)
    {
        Model = model;
        // Cancels any pending load, so only the most recently requested model is built.
        StopAllCoroutines();
        StartCoroutine(DoLoadUnit(index));
    }

    public void FocusUnit(bool victory)
    {
        // Stored even when the model is not loaded yet, so that the load callback can apply it.
        _playVictory = victory;
        if(_unitLoaded)
        {
            DoFocusUnit(victory);
        }
    }

    public void SetEnabled(bool value)
    {
        _unit.gameObject.SetActive(value);
        gameObject.SetActive(value);
    }
}
