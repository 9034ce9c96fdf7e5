/*
 * Listens on the main command stream for player-info data, spawns one unit model and one info
 * window per unit, then moves the orbit camera's target from a fixed start point onto the player's
 * unit. LoadContent runs as a coroutine spread over several frames, and when it finishes it
 * switches the state to Intro. LateUpdate then runs the intro pan and afterwards the Default mode,
 * where a click that isn't a drag eases the camera target toward the clicked unit. The info
 * windows are parented under the GUI root rather than this object, so they are tracked in _windows
 * and destroyed here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Protocols;
using Evolution;
using Evolution.GameModel;
using UnityEngine;
using Yarx;

public class PlayerInfoViewerController : MonoBehaviour
{
    private float _transitionDuration = 0.3f;
    /// <summary>
    /// Starting at float.MaxValue keeps the click transition in UpdateDefault idle until a click on
    /// a unit resets the timer to 0.
    /// </summary>
    private float _transitionTimer = float.MaxValue;

    private Vector3 _introStartPos = new Vector3(0, 1, 3);
    /// <summary>
    /// LoadContent replaces this with the player unit's x and z at height 1.
    /// </summary>
    private Vector3 _introFinishPos = new Vector3(0, 0.89f, 0);
    private float _introDuration = 1;

    private enum PlayerInfoViewerState
    {
        Default,
        Intro
    }

    /// <summary>
    /// Created in OnEnable and disposed in OnDisable, so each enable subscribes afresh.
    /// </summary>
    private CompositeDisposable _subscriptions;


    private bool _isPressed = false;
    private Vector3 _prevMouse;
    private Vector3 _finishTargetPosition;
    private Vector3 _startTargetPosition;

    private PlayerInfoViewerState _currentState;

    private float _introTimer;

    private List<GameObject> _windows;

    void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerInfoViewerData>(OnPlayerInfoViewerData));
    }


    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    void Start()
    {
        _windows = new List<GameObject>();
    }

    /// <summary>
    /// The windows sit under the GUI root, so destroying this object alone would leave them behind.
    /// </summary>
    void OnDestroy()
    {
        if (_windows != null)
        {
            foreach (var window in _windows)
            {
                Destroy(window);
            }
            _windows.Clear();
        }
        _windows = null;
    }

    void LateUpdate()
    {
        switch (_currentState)
        {
            case PlayerInfoViewerState.Default:
            {
                UpdateDefault();
            }
            break;
            case PlayerInfoViewerState.Intro:
            {
                UpdateIntro();
            }
            break;
        }
    }

    private void OnPlayerInfoViewerData(PlayerInfoViewerData obj)
    {
        StartCoroutine(LoadContent(obj));
    }

    private IEnumerator LoadContent(PlayerInfoViewerData obj)
    {
        float padding = 1.7f;
        List<float> x = new List<float>();
        bool playerInfo = true;
        // Sets the x slots for one to three units, 1.7 apart. Two units get -0.85 and 0.85. Three
        // units get -1.7, 1.7 and 0.
        switch (obj.Units.Length)
        {
            case 1:
            {
                x.Add(0);
                // This is only set to false when a single unit has bot private data. With two or
                // three units it stays true.
                playerInfo = obj.Units[0].Unit.BotPrivateData == null;
            }
            break;

            case 2:
            {
                x.Add(-padding / 2f);
                x.Add(padding / 2f);
            }
            break;

            case 3:
            {
                x.Add(-padding);
                x.Add(padding);
                x.Add(0);
            }
            break;
        }
        
        foreach (var unit in obj.Units)
        {
            var unitPrefab = (GameObject)Resources.Load("Characters/UnitPrefab");
            var unitGo = Utils.MakeGameObj(unitPrefab, null, string.Empty, true);

            unitGo.transform.parent = transform;
            // A player or captain takes the last slot and any other unit takes the first. With
            // three units the player lands on the centre slot 0, and the others land at -1.7 and
            // then 1.7.
            if (unit.Unit.Role == ModelUnit.RoleE.Player ||
                unit.Unit.InGroupType == ServerData.UnitInGroup.TypeE.Capitan)
            {
                unitGo.transform.localPosition = new Vector3(x[x.Count - 1], 0, 0);
                x.RemoveAt(x.Count - 1);
            }
            else
            {
                unitGo.transform.localPosition = new Vector3(x[0], 0, 0);
                x.RemoveAt(0);
            }

            // The UnitController is only read after a frame has ended following the spawn.
            yield return new WaitForEndOfFrame();

            UnitController unitController = unitGo.GetComponent<UnitController>();
            Debug.Log(unit.Unit.IsHasWings);
            unitController.InitModelOnly(unit.Unit.Model, unit.Unit.Scale, unit.Unit.Parts, unit.Unit.WeaponParams, false, unit.Unit.IsHasWings);

            unitController.Fsm.Fsm.Event("AnimateIdleInventory");

            unitGo.name = "unit_" + unit.Unit.InBattleId;

            // This trigger capsule, 2 high and centred 1 up, gives the click raycast in
            // UpdateDefault something to hit on the unit.
            CapsuleCollider collider = unitGo.GetComponent<CapsuleCollider>();
            if (collider == null)
            {
                collider = unitGo.AddComponent<CapsuleCollider>();
            }
            collider.radius = 0.7f;
            collider.height = 2;
            collider.center = new Vector3(0, 1, 0);
            collider.isTrigger = true;

            if (unit.Unit.Role == ModelUnit.RoleE.Player)
            {
                // This uses the world position, so it is where the intro pan ends.
                _introFinishPos = new Vector3(unitGo.transform.position.x, 1, unitGo.transform.position.z);
            }

            var infoPrefab = (GameObject)Resources.Load("GUI/UnitInfoViewer/UnitInfoWindow");
            var infoGo = Utils.MakeGameObj(infoPrefab, null, string.Empty, true);
            _windows.Add(infoGo);

            infoGo.transform.parent = GUIController.I.UIRoot.transform;
            infoGo.transform.localPosition = new Vector3();
            infoGo.transform.localScale = Vector3.one;
            infoGo.transform.localRotation = Quaternion.identity;

            UnitInfoWindow infoWindow = infoGo.GetComponent<UnitInfoWindow>();

            infoWindow.Init(unitController);

            var contentFx = unitGo.GetComponentInChildren<ContentFxs>();

            // The window follows the unit's CritDamagePos point.
            infoWindow.SetTargetBone(contentFx.CritDamagePos);
            infoWindow.IsInverted = true;

            infoWindow.SetUnitInfo(unit.Unit, playerInfo);

            yield return new WaitForEndOfFrame();
        }

        // Once every unit is built, it announces the load, places the camera target at the intro
        // start, and starts the intro with its timer reset.
        CommandsStreams.Main.OnNext(new PlayerInfoViewerContentLoaded());

        CameraOrbitController.I.Target.position = _introStartPos;
        _currentState = PlayerInfoViewerState.Intro;
        _introTimer = 0;
        GUIController.I.SceneLoaderHide();

        if (CameraController.I != null)
        {
            CameraController.I.SingleCamera.backgroundColor = new Color(255 / 255f, 255 / 255f, 255 / 255f);
        }

        GUIController.I.Push(GUIType.PVPUserInfo);
    }

    private void UpdateIntro()
    {
        // While the scene loader is still showing, the intro timer doesn't advance.
        if (GUIController.I.SceneLoaderRoot.gameObject.activeSelf) return;

        if (_introTimer < _introDuration)
        {
            _introTimer += Time.deltaTime;

            // With the 1 second duration, after 0.5 s the target is halfway between start and
            // finish. Once the timer reaches the duration, the next frame switches to Default.
            float targetProgress = Mathf.Clamp01(_introTimer / _introDuration);

            CameraOrbitController.I.Target.position = Vector3.Lerp(_introStartPos, _introFinishPos, targetProgress);
        }
        else
        {
            _currentState = PlayerInfoViewerState.Default;
        }
    }

    private void UpdateDefault()
    {
        
        // If the pointer moves more than 2 pixels in one frame while held, the press is dropped,
        // so drags don't count as clicks. _prevMouse is refreshed every frame further down.
        if (Input.GetMouseButton(0))
        {
            Vector3 delta = Input.mousePosition - _prevMouse;

            if (delta.magnitude > 2f)
            {
                _isPressed = false;
            }
        }

        if (_isPressed)
        {
            if (Input.GetMouseButtonUp(0))
            {
                Ray ray = CameraController.I.SingleCamera.ScreenPointToRay(Input.mousePosition);

                RaycastHit ri;
                // The ray reaches only 100 units and only hits the GUI_01 layer.
                if (Physics.Raycast(ray, out ri, 100f, LayerMask.GetMask("GUI_01")))
                {
                    UnitController unit = ri.collider.GetComponent<UnitController>();

                    if (unit != null)
                    {
                        Vector3 target = unit.transform.position;
                        // It keeps the current target height, so the camera only pans sideways.
                        target.y = CameraOrbitController.I.Target.position.y;

                        // A new click during a transition restarts it from wherever the target is
                        // now.
                        _transitionTimer = 0;
                        _startTargetPosition = CameraOrbitController.I.Target.position;
                        _finishTargetPosition = target;
                    }
                }

                _isPressed = false;
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                _isPressed = true;
            }
        }

        _prevMouse = Input.mousePosition;

       

        // This eases the target to the clicked unit over 0.3 s, in the same way as the intro pan.
        if (_transitionTimer < _transitionDuration)
        {
            _transitionTimer += Time.deltaTime;

            float progress = Mathf.Clamp01(_transitionTimer / _transitionDuration);

            CameraOrbitController.I.Target.position = Vector3.Lerp(_startTargetPosition, _finishTargetPosition, progress);
        }
    }
}
