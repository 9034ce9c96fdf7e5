/*
 * Renders one character model into a screen rectangle through its own camera, for profile and
 * inventory screens. LoadUnit destroys any previous unit and wings, builds a new unit either at
 * once or asynchronously behind a loader window, parents it under UnitRoot, then reports
 * completion through the FSM bool "AllLoaded" and a GUIUnitLoaded command. Handlers subscribed in
 * OnEnable react to profile tab, inventory filter and item put-on events. They either reload the
 * model with new parts or a new weapon, or pick a bone and field of view for the camera to frame.
 * Each Update toggles the FSM against dialogs, rescales the unit when needed and eases the camera
 * toward the chosen bone.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution;
using Evolution.Util;
using HutongGames.PlayMaker;
using UnityEngine;
using Yarx;

public class UnitRenderer : MonoBehaviour
{
    private GameObject _unit;
    private GameObject _wings;
    private Rect _prevRect;
    private FsmRect _fsmRect;
    private bool _isStarted;
    private string _boneName;
    private Transform _targetBone;
    private bool _isNeedUpdateScale;
    /// <summary>
    /// Field of view the camera eases toward in UpdateTargeting; 60 is the wide default that the
    /// tab and item handlers return to.
    /// </summary>
    private float _targetFov = 60;
    private Vector3? _middle;

    public Camera Camera;
    public bool autoScale = true;
    public Transform UnitRoot;
    public Rect ScreenRect;
    public PlayMakerFSM Fsm;

    public bool IsCameraSliding { get; private set; }

    public GameObject ModelLoaderPrefab;
    /// <summary>
    /// Callback passed to LoadUnit on reloads caused by put-on events; when it is null,
    /// UpdateScale_ is passed instead.
    /// </summary>
    internal ActionD<GameObject> PostLoadAction;
    private string _modelName;
    private string[] _parts;
    private WeaponParams _weaponsParams;
    /// <summary>
    /// Id of the last weapon item seen by ItemPutOnHandler; -1 means none yet, so the first real
    /// weapon put-on always reloads.
    /// </summary>
    private int _lastWeaponItem = -1;

    void Start()
    {
        Camera.enabled = false;
        // Cached so UpdateScale can copy ScreenRect into the FSM; the camera stays off until
        // Update sees a loaded unit.
        _fsmRect = Fsm.Fsm.Variables.GetFsmRect("ScreenRect");
        _isStarted = false;
    }

    private CompositeDisposable _subscriptions;

    void OnEnable()
    {
        // A fresh container on each enable, disposed in OnDisable, so the handlers run only while
        // the component is enabled.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(InventoryController.CurrentFilter.Subscribe(OnInventoryControllerFilterChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.ItemPutOn>(ItemPutOnHandler));
        _subscriptions.Add(ProfileController2.CurrentTab.Subscribe(OnTabChanged2));
    }

    private void OnTabChanged2(ProfileTab obj)
    {
        // Each tab starts from the wide view with no bone; tabs not listed below keep that.
        _targetFov = 60;
        SetTargetBone(string.Empty);
        switch (obj)
        {
            case ProfileTab.Summary:
            case ProfileTab.Memo:
                _targetFov = 40;
                SetTargetBone("pelvis");
                break;
            case ProfileTab.Armor:
                SwitchTargetingBone(ServerData.Item.TypeE.Armor);
                break;
            case ProfileTab.Helmet:
                SwitchTargetingBone(ServerData.Item.TypeE.Helm);
                break;
            case ProfileTab.Weapon:
                SwitchTargetingBone(ServerData.Item.TypeE.Weapon);
                break;
            case ProfileTab.Weapon2:
                SwitchTargetingBone(ServerData.Item.TypeE.Weapon);
                break;
            case ProfileTab.Squad:
                _targetFov = 50;
                SetTargetBone("pos_info");
                break;
        }
    }

    private void OnInventoryControllerFilterChanged(ServerData.Item.TypeE obj)
    {
        SwitchTargetingBone(obj);
    }

    // there is such top level GameObject, left from the last loading
    void OnDestroy()
    {
        var modelLoader = GameObject.Find("ModelLoaderWindow");
        if (modelLoader != null)
        {
            DestroyImmediate(modelLoader);
        }
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Acts only on real or fictive (preview) put-ons; any other put-on event is ignored.
    /// </summary>
    private void ItemPutOnHandler(Evolution.Protocols.ItemPutOn obj)
    {
        if (obj.Item.IsPuton || obj.IsFictivePut)
        {
            if (obj.Item.Item.Type == ServerData.Item.TypeE.Weapon)
            {
                var weaponParams = ModelGame.I.Player.CurrentWeaponParams;

                if (obj.IsFictivePut)
                {
                    // A preview weapon is shown through temporary params in the Pistol slot, so
                    // the player's real weapon params are left unchanged.
                    var fictiveParams = new WeaponParams(weaponParams.OwnerUnit, Evolution.GameModel.ModelUnit.CurrentWeaponSlotE.Pistol, false);
                    fictiveParams.FictiveWeapon = obj.Item.Item;

                    weaponParams = fictiveParams;
                    weaponParams.Reset();

                    // Passing whether wings exist now keeps them across the weapon reload.
                    LoadUnit(_modelName, 1, _parts, weaponParams, false, _wings != null, true, PostLoadAction ?? UpdateScale_);
                }
                else
                    if (_lastWeaponItem != obj.Item.Item.Id)
                    {
                        LoadUnit(_modelName, 1, _parts, weaponParams, false, _wings != null, true, PostLoadAction ?? UpdateScale_);
                    }
                _lastWeaponItem = obj.Item.Item.Id;
            }
            if (obj.Item.Item.Type == ServerData.Item.TypeE.Armor)
            {
                var partPref = string.Empty;
                foreach (var skill in obj.Item.Item.Skills)
                {
                    // The armor's "Model" skill value names the part folder; for model "M" and
                    // value "V" the body part becomes "Characters/M/V/body".
                    if (skill.SkillCode == "Model") { partPref = skill.Value; break;}
                }
                if (partPref != string.Empty)
                {
                    partPref = "Characters/" + _modelName + "/" + partPref;
                    var x = Utils.Find(_parts, s => s.EndsWith("/body"));
                    if (x != null && x == partPref + "/body")
                    {
                        // Body already uses this armor, so nothing reloads and the bone switch
                        // below is also skipped.
                        return;
                    }

                    // The head entry is rebuilt from the helm's own "Model" skill; the prefix
                    // stays empty when the armor has no helm or the helm has no such skill.
                    var helmPartPref = string.Empty;
                    if (obj.Item.Item.Helm != null)
                    {
                        foreach (var skill in obj.Item.Item.Helm.Skills)
                        {
                            if (skill.SkillCode == "Model")
                            {
                                helmPartPref = skill.Value;
                                break;
                            }
                        }
                    }
                    if (helmPartPref != string.Empty)
                    {
                        helmPartPref = "Characters/" + _modelName + "/" + helmPartPref;
                    }

                    _parts = _parts.ReplaceIf(s => s.EndsWith("/head"), s => helmPartPref + "/head");
                    _parts = _parts.ReplaceIf(s => s.EndsWith("/body"), s => partPref + "/body");
                    // Reuses the weapon from the last load, and wings now follow the armor's
                    // IsHasWings.
                    LoadUnit(_modelName, 1, _parts, _weaponsParams, false, obj.Item.Item.IsHasWings, true, PostLoadAction ?? UpdateScale_);
                }
            }

            // Reframes for the item type; an armor without a Model skill reaches here without any
            // reload.
            SwitchTargetingBone(obj.Item.Item.Type);
        }
    }

    /// <summary>
    /// Weapon and armor get a close view on a bone, ammo and equipment reset to the wide view, and
    /// any other type leaves the current framing.
    /// </summary>
    private void SwitchTargetingBone(ServerData.Item.TypeE itemType)
    {
        switch (itemType)
        {
            case ServerData.Item.TypeE.Weapon:
                _targetFov = 24;
                SetTargetBone("middle");
                break;
            case ServerData.Item.TypeE.Armor:
                _targetFov = 30;
                SetTargetBone("chest");
                break;
            case ServerData.Item.TypeE.Ammo:
                _targetFov = 60;
                SetTargetBone(string.Empty);
                break;
            case ServerData.Item.TypeE.Equipment:
                _targetFov = 60;
                SetTargetBone(string.Empty);
                break;
                default:
                break;
        }
    }

    /// <summary>
    /// Sliding starts only when the bone name changes, but the cached transform is always cleared
    /// so FindBone resolves it again in a possibly reloaded model.
    /// </summary>
    private void SetTargetBone(string boneName)
    {
        if (_boneName != boneName)
        {
            IsCameraSliding = true;
        }
        _boneName = boneName;
        _targetBone = null;
    }

    /// <summary>
    /// True when the model name matches, every requested part is among the current parts (order and
    /// extra current parts are ignored), and the weapon prefab is the same; an empty parts array
    /// passes the part check.
    /// </summary>
    public bool IsAlreadyLoaded(string model, string[] parts, WeaponParams weapon)
    {
        if (model != _modelName)
        {
            return false;
        }

        for (int i = 0; i < parts.Length; i++)
        {
            if (_parts.IndexOf(parts[i]) == -1)
            {
                return false;
            }
        }

        if (weapon.Prefab != _weaponsParams.Prefab)
        {
            return false;
        }

        return true;
    }

    public void LoadUnit(string model, float scale, string[] parts, WeaponParams weapon, bool playVictory, bool hasWings, bool useAsyncLoad = false, ActionD<GameObject> action = null)
    {
        if (_unit != null)
        {
            var uc = _unit.GetComponent<UnitController>();
            // The controller is prepared before DestroyImmediate removes the object in the same
            // frame.
            uc.PrepareToDie();
            DestroyImmediate(_unit);
            _unit = null;
            _middle = null;
        }
        if (_wings != null)
        {
            DestroyImmediate(_wings);
            _wings = null;
        }

        // Cleared first so the FSM sees a loading state until one of the branches below sets it
        // back.
        Fsm.Fsm.GetFsmBool("AllLoaded").Value = false;
        _modelName = model;
        _parts = parts;
        _weaponsParams = weapon;
        var prefab = (GameObject)Utils.LoadResource("Characters/UnitPrefab");
        _unit = Utils.MakeGameObj(prefab, null);
        _unit.transform.position = new Vector3(0, 0, 0);
        var controller = _unit.GetComponent<UnitController>();
        // A loader window left by an earlier async load is removed before a new one is made.
        if (GameObject.Find("ModelLoaderWindow") != null)
        {
            DestroyImmediate(GameObject.Find("ModelLoaderWindow"));
        }
        if (useAsyncLoad)
        {
            var mlw = Utils.MakeGameObj(ModelLoaderPrefab, GUIController.I.Camera.transform, "ModelLoaderWindow");
            mlw.transform.localScale = new Vector3(1, 1, 1);
            // Places the loader panel half the render rectangle's width to the side, scaled by
            // UICamera.Scale.
            mlw.GetComponentInChildren<UIPanel>().transform.localPosition = new Vector3(ScreenRect.width * UICamera.Scale / 2, 0, -30);

            UnitViewCache.I.Clear();
            controller.InitModelOnly(model, scale, parts, weapon, false, hasWings, true, () =>
            {
                // If the unit's root or UnitRoot is gone when loading finishes, the unit is
                // dropped, "AllLoaded" stays false, and the loader window is left for the next
                // LoadUnit or OnDestroy to remove.
                if (controller.Root == null || UnitRoot == null)
                {
                    Destroy(_unit);
                    return;
                }
                DestroyImmediate(mlw);
                _unit.transform.parent = UnitRoot;
                _unit.transform.localPosition = new Vector3();
                _unit.SetLayerRecursively(UnitRoot.gameObject.layer);
                _unit.transform.localRotation = Quaternion.identity;
                _isStarted = true;
                controller.Root.SetActive(true);
                if (playVictory)
                {
                    controller.AnimateVictoryAndIdleInventory();
                }
                else
                {
                    controller.AnimateIdleInventory();
                }
                if (action != null)
                {
                    action(_unit);
                }
                if (hasWings)
                {
                    LoadWings(_unit);
                }
                Fsm.Fsm.GetFsmBool("AllLoaded").Value = true;
                // Only the async path sets this, so the next Update rescales even when ScreenRect
                // has not changed.
                _isNeedUpdateScale = true;
                CommandsStreams.Main.OnNext(new GUIUnitLoaded(_unit));
            });
        }
        else
        {
            UnitViewCache.I.Clear();
            controller.InitModelOnly(model, scale, parts, weapon, false, hasWings);
            _unit.transform.parent = UnitRoot;
            _unit.transform.localPosition = new Vector3();
            _unit.SetLayerRecursively(UnitRoot.gameObject.layer);
            _unit.transform.localRotation = Quaternion.identity;
            _isStarted = true;
            if (hasWings)
            {
                LoadWings(_unit);
            }
            Fsm.Fsm.GetFsmBool("AllLoaded").Value = true;
            CommandsStreams.Main.OnNext(new GUIUnitLoaded(_unit));
        }

        // Reapplies the current tab's framing and clears the cached bone, so the camera looks for
        // its target in the new model; put-on handlers override this afterwards.
        OnTabChanged2(ProfileController2.CurrentTab.CurrentValue);
    }
    
    /// <summary>
    /// Wings go under a child named "wings" if the unit has one, else under the unit root, with a
    /// reset local transform and the unit's layer.
    /// </summary>
    void LoadWings(GameObject unit)
    {
        _wings = Utils.MakeGameObj("Characters/Man2/Man_35/wings", null);
        _wings.SetLayerRecursively(unit.layer);
        var objBone = Utils.FindChildByName(unit.transform, "wings");
        _wings.transform.parent = objBone == null ? unit.transform : objBone;
        _wings.transform.localPosition = new Vector3();
        _wings.transform.localRotation = Quaternion.identity;
        _wings.transform.localScale = Vector3.one;
    }

    void Update()
    {
        // The FSM is paused while any dialog or modal is visible and resumed once none is.
        if (GUIController.I.IsDialogVisible || GUIController.I.IsModalVisible)
        {
            if (Fsm.enabled)
            {
                Fsm.enabled = false;
            }
        }
        if (!GUIController.I.IsDialogVisible && !GUIController.I.IsModalVisible)
        {
            if (!Fsm.enabled)
            {
                Fsm.enabled = true;
            }
        }

        if (_unit == null)
        {
            return;
        }
        // The camera is turned on lazily, only once a unit exists.
        if (!Camera.enabled)
        {
            Camera.enabled = true;
        }
        if (_prevRect != ScreenRect || _isNeedUpdateScale)
        {
            if (autoScale)
            {
                UpdateScale();
            }
        }

        UpdateTargeting();
    }

    /// <summary>
    /// While a bone is named but not yet found, the camera does not move; FindBone keeps retrying
    /// each frame.
    /// </summary>
    private void UpdateTargeting()
    {
        if (!string.IsNullOrEmpty(_boneName) && _targetBone == null)
        {
            FindBone();
            return;
        }

        // Eases by 7·dt of the remaining gap; at 60 fps (dt ≈ 0.0167) about 12% per frame.
        Camera.fieldOfView = Mathf.Lerp(Camera.fieldOfView, _targetFov, 7 * Time.deltaTime);

        var cameraPos = Camera.transform.position;
        if (_targetBone != null)
        {
            var pos = _targetBone.transform.position;
            cameraPos.x = pos.x;
            cameraPos.y = _targetBone.transform.position.y;
        }
        else
        {
            // With no target bone the camera slides back to the world origin, including z.
            cameraPos = new Vector3();
        }

        Camera.transform.position = Vector3.Lerp(Camera.transform.position, cameraPos, 15 * Time.deltaTime);

        // Sliding ends once the camera is within 0.01 units of its target.
        if (Vector3.Distance(Camera.transform.position, cameraPos) < 0.01f)
        {
            IsCameraSliding = false;
        }
    }

    /// <summary>
    /// Waits until some animation state has advanced at least one frame, so bones are posed before
    /// being read. Fallback chain: a missing "pos_info" or "pelvis" ends in a search for
    /// "bip_pelvis", and UnitRoot is used if that also fails, so the search then stops.
    /// </summary>
    private void FindBone()
    {
        var anim = GetComponentInChildren<Animation>();
        if (anim == null)
        {
            return;
        }
        var isAnimationStarted = false;
        foreach (AnimationState s in anim)
        {
            if (s.time >= Time.deltaTime)
            {
                isAnimationStarted = true;
                break;
            }
        }
        if (!isAnimationStarted)
        {
            return;
        }

        _targetBone = Utils.FindChildByName(UnitRoot.transform, _boneName);
        if (_boneName == "pos_info" && _targetBone == null)
        {
            _boneName = "pelvis";
        }
        if (_boneName == "pelvis" && _targetBone == null)
        {
            _boneName = "bip_pelvis";
            _targetBone = Utils.FindChildByName(UnitRoot.transform, _boneName);
        }
        if (_targetBone == null)
        {
            _targetBone = UnitRoot;
        }
    }

    /// <summary>
    /// Adapter so UpdateScale fits the ActionD&lt;GameObject&gt; callback of LoadUnit.
    /// </summary>
    private void UpdateScale_(GameObject go)
    {
        UpdateScale();
    }

    public void UpdateScale()
    {
        if (!_isStarted)
        {
            return;
        }
        if (Camera == null || _unit == null)
        {
            return;
        }
        // Measuring is done at a fixed 60° view, and the current eased value is restored at the
        // end.
        var oldFov = Camera.fieldOfView;
        Camera.cullingMask = (1 << LayerMask.NameToLayer("Unit")) | (1 << LayerMask.NameToLayer("UnitController"));
        Camera.fieldOfView = 60;
        Camera.pixelRect = ScreenRect;
        _fsmRect.Value = ScreenRect;
        var bones = Utils.FindChildByName(_unit.transform, "bones");
        if (bones == null)
        {
            return;
        }
        // Bone bounds relative to the unit: x = min X, y = max X, z = min Y, w = max Y; they start
        // at zero, so they always include the origin.
        var aabb = new Vector4();
        // Depth-first walk of the whole "bones" hierarchy using an explicit stack.
        var queue = new Stack<Transform>();
        queue.Push(bones);
        while (queue.Count > 0)
        {
            var child = queue.Pop();
            var w = child.position - _unit.transform.localPosition;
            if (aabb.x > w.x)
            {
                aabb.x = w.x;
            }
            if (aabb.y < w.x)
            {
                aabb.y = w.x;
            }
            if (aabb.z > w.y)
            {
                aabb.z = w.y;
            }
            if (aabb.w < w.y)
            {
                aabb.w = w.y;
            }
            foreach (Transform ch in child)
            {
                queue.Push(ch);
            }
        }

        var b = new Vector3(aabb.y - aabb.x, 0, UnitRoot.transform.localPosition.z);
        var c = new Vector3(0, aabb.w - aabb.z, UnitRoot.transform.localPosition.z);

        b = Camera.WorldToScreenPoint(b);
        c = Camera.WorldToScreenPoint(c);
        var scale = 1f;
        // Fits whichever projected extent is larger, width or height; e.g. pixel height 400 and
        // c.y 100 give 400/2/100 = 2, doubled below to 4.
        if (b.x < c.y)
        {
            var r = Camera.pixelRect;
            scale = r.height / 2 / c.y;
        }
        else
        {
            scale = Camera.pixelRect.width / 2 / b.x;
        }
        scale *= 2;
        // Whole-body framings use a fixed scale instead of the fitted one.
        if (_boneName == "pos_info" || _boneName == "pelvis" || _boneName == "bip_pelvis")
        {
            scale = 0.8f;
        }
        _unit.transform.localScale = new Vector3(scale, scale, scale);
        // Moves the unit down by half its bone height times scale; bounds y 0..2 with scale 0.8
        // give y = -0.8.
        _unit.transform.localPosition = new Vector3(0, (aabb.z - aabb.w) / 2, 0) * scale;
        _prevRect = ScreenRect;
        Camera.fieldOfView = oldFov;
        _isNeedUpdateScale = false;
    }
}
