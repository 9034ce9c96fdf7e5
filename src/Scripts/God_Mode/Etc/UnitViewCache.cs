using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Evolution.GameModel;
using UnityEngine;
using Yarx;
using Yarx.Collections;

/// <summary>
/// Cache for UnitView insances.
/// </summary>
public class UnitViewCache : MonoBehaviour
{
    /// <summary>
    /// Static handle to the live instance. It is null until Start runs and again after OnDestroy.
    /// </summary>
    public static UnitViewCache I { get; private set; }
    /// <summary>
    /// Prefab instantiated by LoadShield. The two-argument Cache path attaches a shield
    /// automatically, but only when its hasShield argument is true.
    /// </summary>
    public GameObject ShieldPrefab;

    /// <summary>
    /// Holds the GUI-switch subscription made in Start, so OnDestroy can dispose it.
    /// </summary>
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Pool of inactive views per CreateKey string. Views in one stack were built from identical
    /// inputs, so any one popped can stand in for another.
    /// </summary>
    private Dictionary<string, Stack<UnitView>> _cache = new Dictionary<string, Stack<UnitView>>();
    /// <summary>
    /// Hand-off slot. LoadUnitView writes the finished view here just before its last yield, and
    /// synchronous callers read it and reset it to null after one MoveNext.
    /// </summary>
    private UnitView _loadingResult;
    private bool _asyncLoadingInProgress;
    /// <summary>
    /// Shared buffer reused by CreateKey so a new builder is not allocated per call. Each call
    /// clears it first.
    /// </summary>
    private static StringBuilder _stringBuilder;

    private void Start()
    {
        I = this;
        // Keeps the cache, and the pooled views parented under it, alive across scene loads.
        DontDestroyOnLoad(this);

        _subscriptions = new CompositeDisposable();
        // Subscribes to GUI switches so the pool can be emptied when a location opens.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
    }

    private void OnDestroy()
    {
        // Destroys pooled and child views before the singleton handle is dropped.
        Clear();
        I = null;

        _subscriptions.Dispose();
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch obj)
    {
        // Only a switch to Location empties the pool. Every other GUI transition keeps the pooled
        // views.
        if (obj.Next == GUIType.Location)
        {
            Clear();
        }
    }

    /// <summary>
    /// Destroys every pooled view, drops all keys and stops any running async loads, so their
    /// callbacks never fire. It then destroys every remaining child of this object. That includes
    /// views a stopped coroutine was still building and fresh views a caller has not yet
    /// reparented, because LoadUnitView parents new views here.
    /// </summary>
    public void Clear()
    {
        foreach (var list in _cache)
        {
            while (list.Value.Count > 0)
            {
                var item = list.Value.Pop();
                // Unity's == treats destroyed objects as null, so views already destroyed
                // elsewhere are skipped.
                if (item != null && item.gameObject != null) Destroy(item.gameObject);
            }
        }
        _cache.Clear();
        StopAllCoroutines();
        // Destroy takes effect at the end of the frame, so destroying children while iterating the
        // transform does not disturb the loop.
        foreach (Transform t in transform)
        {
            if (t != null && t.gameObject != null) Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// Returns a view to the stack for its own CacheKey, creating that stack on first use. CacheKey
    /// must already be set, as LoadUnitView does, or the view is filed under the wrong key.
    /// </summary>
    internal void PushUnitView(UnitView view)
    {
        if (_cache.ContainsKey(view.CacheKey))
        {
            _cache[view.CacheKey].Push(view);
        }
        else
        {
            var stack = new Stack<UnitView>();
            stack.Push(view);
            _cache.Add(view.CacheKey, stack);
        }
        // Reparenting under the cache lets the view survive scene loads and be destroyed by Clear.
        // Deactivating hides it until it is handed out again.
        view.transform.parent = transform;
        view.gameObject.SetActive(false);
    }

    /// <summary>
    /// Pops a pooled view when one exists for the key. Otherwise it builds one synchronously in
    /// this same call. A popped view comes back as it was pushed: inactive and parented to this
    /// object.
    /// </summary>
    public UnitView GetUnitView(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings)
    {
        var key = CreateKey(model, scale, parts, weaponParams, hasShield, hasWings);
        UnitView result = null;
        if (_cache.ContainsKey(key))
        {
            var stack = _cache[key];
            if (stack.Count > 0)
            {
                return stack.Pop();
            }
            else
            {
                // With useAsyncLoad false the coroutine has no intermediate yields, so one
                // MoveNext runs the whole build up to the final yield, after _loadingResult has
                // been set.
                LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings).MoveNext();
                result = _loadingResult;
                _loadingResult = null;
                return result;
            }
        }
        else
        {
            LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings).MoveNext();
            result = _loadingResult;
            _loadingResult = null;
            result.CacheKey = key;
            return result;
        }
    }

    /// <summary>
    /// Builds the pool key as one line per input: model, scale, each non-empty part, each weapon's
    /// non-empty Prefab, then the two flags. For example, model "M", scale 1.5, parts {"body", "",
    /// "head"}, one weapon with Prefab "W", no shield and wings gives the lines M, 1.5, body, head,
    /// W, False, True. Empty parts and weapons without a prefab are skipped, so {"a", ""} and {"a"}
    /// produce the same key. Weapon Type never enters the key.
    /// </summary>
    public static string CreateKey(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings)
    {
        if (_stringBuilder == null) _stringBuilder = new StringBuilder();
        // Resets the shared buffer. ToString returns a new string, so reusing the builder leaves
        // earlier keys intact.
        _stringBuilder.Remove(0, _stringBuilder.Length);
        _stringBuilder.AppendLine(model);
        _stringBuilder.AppendLine(scale.ToString());
        foreach (string part in parts)
        {
            if (!string.IsNullOrEmpty(part)) _stringBuilder.AppendLine(part);
        }
        foreach (var wp in weaponParams)
        {
            if (wp != null && !string.IsNullOrEmpty(wp.Prefab)) _stringBuilder.AppendLine(wp.Prefab);
        }
        _stringBuilder.AppendLine(hasShield.ToString());
        _stringBuilder.AppendLine(hasWings.ToString());
        return _stringBuilder.ToString();
    }

    /// <summary>
    /// If a view is pooled and a callback is given, the view is popped and handed to the callback
    /// inside this call. Every other case starts LoadUnitView as a frame-spread coroutine that
    /// calls the callback with the new view when it finishes. The callback can therefore run
    /// immediately or several frames later.
    /// </summary>
    public void GetUnitViewAsync(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings, Action<UnitView> asyncResult)
    {
        var key = CreateKey(model, scale, parts, weaponParams, hasShield, hasWings);
        if (_cache.ContainsKey(key))
        {
            var stack = _cache[key];
            if (stack.Count > 0)
            {
                if (asyncResult != null)
                {
                    var result = stack.Pop();
                    asyncResult(result);
                }
                else
                {
                    // Without a callback the pooled view stays in its stack and a new one is built
                    // in the background instead.
                    StartCoroutine(LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings, true, asyncResult));
                }
            }
            else
            {
                StartCoroutine(LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings, true, asyncResult));
            }
        }
        else
        {
            StartCoroutine(LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings, true, asyncResult));
        }
    }

    /// <summary>
    /// Builds one view in stages. It creates the UnitView shell under this object and assembles the
    /// parts onto the first part's skeleton. Next it sets light-probe anchors and applies the
    /// scale. Finally it attaches weapons with their animation clips, and wings if requested. With
    /// useAsyncLoad true it yields a frame after the shell, after each part, after each weapon and
    /// after each clip. With false, its only yield is the final one.
    /// </summary>
    private System.Collections.IEnumerator LoadUnitView(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings,
        bool useAsyncLoad = false, Action<UnitView> action = null)
    {
        // The same key callers compute is stored on the view, so PushUnitView can return it to the
        // right stack later.
        var key = CreateKey(model, scale, parts, weaponParams, hasShield, hasWings);

        var unitViewGo = Utils.MakeGameObj("Characters/UnitView");
        var result = unitViewGo.GetComponent<UnitView>();
        result.CacheKey = key;
        result.Scale = scale;
        result.transform.parent = this.transform;
        // Resets the local transform so the assembly starts at the shell's origin. The requested
        // scale is applied only after the parts are attached.
        result.transform.localPosition = Vector3.zero;
        result.transform.localScale = Vector3.one;
        result.transform.localRotation = Quaternion.identity;
        var scaleVec = new Vector3(scale, scale, scale);

        GameObject viewRoot = null;
        if (useAsyncLoad)
            yield return null;
        if (parts != null)
        {
            HelmParams helmParams = null;
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                // A part that fails to load is logged and skipped. If the first part fails, the
                // next loadable part becomes the root instead.
                var partPrefab = Utils.LoadResource(part) as GameObject;
                if (partPrefab == null)
                {
                    Utils.LogForce("CANT LOAD PART", model, part);
                    continue;
                }
                //первый префаб – корень
                if (viewRoot == null)
                {
                    // The root prefab is kept whole, as the skeleton that later parts bind to. Its
                    // HelmParams, if present, decides whether later "head" parts are attached.
                    viewRoot = Utils.MakeGameObj(partPrefab, true);
                    viewRoot.transform.parent = result.transform;
                    result.Root = viewRoot;
                    viewRoot.transform.localPosition = Vector3.zero;
                    viewRoot.transform.localRotation = Quaternion.identity;

                    helmParams = viewRoot.GetComponent<HelmParams>();
                }
                else
                {
                    // When the root's HelmParams has ShowHelmet false, any later part whose
                    // resource path contains "head" is left out.
                    if (helmParams != null && !helmParams.ShowHelmet && part.Contains("head"))
                        continue;
                    // Non-root parts serve only as a source of meshes. Each skinned renderer is
                    // copied onto the root skeleton, then the temporary instance is destroyed.
                    var partGO = Utils.MakeGameObj(partPrefab, true);
                    var renderers = partGO.GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (var render in renderers)
                    {
                        ProcessBonedObject(render, viewRoot);
                    }
                    Destroy(partGO);
                }
                if (useAsyncLoad)
                    yield return null;
            }
            // Any renderer still lacking a light-probe anchor gets the "spine" child, or else the
            // "bones" child, or else the view's own transform.
            var rnds = result.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var rndr in rnds)
            {
                if (rndr.lightProbeAnchor == null)
                {
                    var spineBone = Utils.FindChildByName(result.transform, "spine");
                    if (spineBone != null) rndr.lightProbeAnchor = spineBone;
                    else
                    {
                        var bonesBone = Utils.FindChildByName(result.transform, "bones");
                        if (bonesBone != null) rndr.lightProbeAnchor = bonesBone;
                        else rndr.lightProbeAnchor = result.transform;
                    }
                }
            }
        }

        // Uniform scale is applied to the whole assembled view at once.
        result.transform.localScale = scaleVec;

        if (weaponParams != null && weaponParams.Length > 0)
        {
            // Adds one tuple per non-null weapon entry. Each holds the weapon's params, its
            // instantiated object (null when Prefab is empty) and the clips loaded for its type.
            result.WeaponTuples = new List<Tuple<WeaponParams, GameObject, List<AnimationClip>>>();
            Tuple<WeaponParams, GameObject, List<AnimationClip>> weaponTuple = null;
            for (int weaponIndex = 0; weaponIndex < weaponParams.Length; weaponIndex ++)
            {
                if (weaponParams[weaponIndex] == null)
                    continue;

                GameObject weapon = null;

                // Load object.
                if (!string.IsNullOrEmpty(weaponParams[weaponIndex].Prefab))
                {
                    var weaponPrefab = Utils.LoadResource(weaponParams[weaponIndex].Prefab) as GameObject;
                    weapon = Utils.MakeGameObj(weaponPrefab, true);

                    // Weapons are attached to the child with this fixed bone name and reset to its
                    // origin.
                    var weaponBone = Utils.FindChildByName(result.transform, "man1_wep_BR1_A_ex");
                    weapon.transform.parent = weaponBone;
                    weapon.transform.localRotation = Quaternion.identity;
                    weapon.transform.localPosition = Vector3.zero;
                    weapon.transform.localScale = scaleVec;
                }

                weaponTuple = new Tuple<WeaponParams, GameObject, List<AnimationClip>>(weaponParams[weaponIndex], weapon, new List<AnimationClip>());
                result.WeaponTuples.Add(weaponTuple);

                if (useAsyncLoad)
                    yield return null;

                // Load animations.
                var animations = GetAnimationSet(result.gameObject, weaponParams[weaponIndex] != null ? weaponParams[weaponIndex].Type : WeaponE.None, model);
                if (animations != null)
                {
                    for (int animationIndex = 0; animationIndex < animations.Count; animationIndex ++)
                    {
                        var animName = animations[animationIndex];
                        // Every animation path must contain '@'. The text after it is the clip
                        // name looked up on the loaded resource, so a path ending in "@run" yields
                        // clip "run".
                        var clipName = animName.Split('@')[1];
                        var animSource = (GameObject)Resources.Load(animName);
                        if (animSource != null)
                        {
                            var clip = animSource.animation.GetClip(clipName);
                            // Only clips for the weapon at index 0 are added to the root's
                            // Animation. Every weapon's clips are also kept in its own tuple.
                            if (weaponIndex == 0)
                            {
                                viewRoot.animation.AddClip(clip, clipName);
                            }
                            if (weaponTuple != null)
                            {
                                weaponTuple.Item3.Add(clip);
                            }
                        }
                        if (useAsyncLoad)
                            yield return null;
                    }
                }
            }
        }
        // Wings are added after weapons and animations.
        if (hasWings)
            LoadWings(result);

        // Async callers receive the view through the callback. _loadingResult is still set for
        // synchronous callers, who read it after MoveNext.
        if (useAsyncLoad && action != null)
            action(result);
        _loadingResult = result;
        yield return null;
    }

    /// <summary>
    /// Prefers an AnimationSet on the view, including inactive children, whose WeaponType matches.
    /// Otherwise it returns a fixed list of resource paths under Characters/ for the model and
    /// weapon type.
    /// </summary>
    private List<string> GetAnimationSet(GameObject root, WeaponE weaponType, string model)
    {
        var sets = root.GetComponentsInChildren<AnimationSet>(true);
        var animSet = sets.FirstOrDefault(s => s.WeaponType == weaponType);
        if (animSet != null)
        {
            return animSet.GetAnimationList();
        }
        else
        {
            var result = new List<string>();
            switch(weaponType)
            {
                // None uses paths without a weapon folder. Pistol, Shotgun and Heavygun share one
                // list shape. MachineGun adds two extra shoot clips. Any other type gets an empty
                // list, so no clips are loaded for it.
                case WeaponE.None:
                    {
                        result.Add("Characters/{0}/Animations/{0}@damage_sit".F(model));
                        result.Add("Characters/{0}/Animations/{0}@damage_stand".F(model));
                        result.Add("Characters/{0}/Animations/{0}@death".F(model));
                        result.Add("Characters/{0}/Animations/{0}@down".F(model));
                        result.Add("Characters/{0}/Animations/{0}@idle_sit".F(model));
                        result.Add("Characters/{0}/Animations/{0}@idle_stand".F(model));
                        result.Add("Characters/{0}/Animations/{0}@idle_inv".F(model));
                        result.Add("Characters/{0}/Animations/{0}@reload_sit".F(model));
                        result.Add("Characters/{0}/Animations/{0}@reload_stand".F(model));
                        result.Add("Characters/{0}/Animations/{0}@run".F(model));
                        result.Add("Characters/{0}/Animations/{0}@shoot_sit".F(model));
                        result.Add("Characters/{0}/Animations/{0}@shoot_stand".F(model));
                        result.Add("Characters/{0}/Animations/{0}@throw_sit".F(model));
                        result.Add("Characters/{0}/Animations/{0}@throw_stand".F(model));
                        result.Add("Characters/{0}/Animations/{0}@up".F(model));
                        result.Add("Characters/{0}/Animations/{0}@victory".F(model));
                        result.Add("Characters/{0}/Animations/{0}@change_sit_in".F(model));
                        result.Add("Characters/{0}/Animations/{0}@change_sit_out".F(model));
                        result.Add("Characters/{0}/Animations/{0}@change_stand_in".F(model));
                        result.Add("Characters/{0}/Animations/{0}@change_stand_out".F(model));
                        result.Add("Characters/{0}/Animations/{0}@damage_force_down".F(model));
                        result.Add("Characters/{0}/Animations/{0}@damage_force_up".F(model));
                    }
                    break;
                case WeaponE.Pistol:
                case WeaponE.Shotgun:
                case WeaponE.Heavygun:
                    {
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@death".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@down".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_inv".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@reload_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@reload_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@run".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@throw_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@throw_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@up".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@victory".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_in".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_out".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_in".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_out".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_down".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_up".F(model, weaponType));
                    }
                    break;
                case WeaponE.MachineGun:
                    {
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@death".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@down".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@idle_inv".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@reload_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@reload_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@run".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_sit2".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@shoot_stand2".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@throw_sit".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@throw_stand".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@up".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@victory".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_in".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_sit_out".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_in".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@change_stand_out".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_down".F(model, weaponType));
                        result.Add("Characters/{0}/Animations/{1}/{0}_{1}@damage_force_up".F(model, weaponType));
                    }
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Copies a skinned renderer from a throwaway part instance onto the root skeleton. A new child
    /// under the root gets the same mesh and materials. Each source bone is replaced by the root's
    /// descendant with the same name, so the mesh deforms with the root's animation. The bone
    /// lookups go through FindChildByName, so a part can only follow the bones whose names the root
    /// skeleton shares.
    /// </summary>
    private void ProcessBonedObject(SkinnedMeshRenderer thisRenderer, GameObject rootObj)
    {
        if (rootObj == null) return;
        var rndrGO = new GameObject(thisRenderer.gameObject.name);
        rndrGO.transform.parent = rootObj.transform;
        var rndr = rndrGO.AddComponent<SkinnedMeshRenderer>();
        // For objects whose name starts with "Worm", skinning keeps updating even when the
        // renderer is off screen.
        if (rndrGO.name.StartsWith("Worm"))
        {
            rndr.updateWhenOffscreen = true;
        }
        var bones = new Transform[thisRenderer.bones.Length];
        for (int i = 0; i < thisRenderer.bones.Length; i++)
        {
            bones[i] = Utils.FindChildByName(rootObj.transform, thisRenderer.bones[i].name);
        }

        rndr.bones = bones;
        rndr.sharedMesh = thisRenderer.sharedMesh;
        rndr.sharedMaterials = thisRenderer.sharedMaterials;

        // The light-probe anchor is remapped by name onto the matching child of the root.
        if (thisRenderer.lightProbeAnchor != null)
            rndr.lightProbeAnchor = Utils.FindChildByName(rootObj.transform, thisRenderer.lightProbeAnchor.name);
        else
            thisRenderer.lightProbeAnchor = rootObj.transform;
    }

    /// <summary>
    /// Returns how many pooled views match the unit's key, or 0 when none exist. It reads
    /// _unitBattleData directly, so that field must be non-null here.
    /// </summary>
    internal int Count(ModelUnit modelUnit)
    {
        var weaponParams = modelUnit.GetWeaponsArray();
        var key = CreateKey(modelUnit.Model, modelUnit.Scale, modelUnit.Parts, weaponParams, modelUnit._unitBattleData.IsHaveShield, modelUnit._unitBattleData.IsHasWings);
        if (_cache.ContainsKey(key))
            return _cache[key].Count;
        else
            return 0;
    }

    /// <summary>
    /// Prebuilds one view synchronously, deactivates it, adds a shield when requested and pushes it
    /// onto its key's stack. Calling it N times warms the pool with N views. The view is already
    /// parented to this object by LoadUnitView, so no reparenting is done here.
    /// </summary>
    internal void Cache(string model, float scale, string[] parts, WeaponParams[] weaponParams, bool hasShield, bool hasWings)
    {
        var key = CreateKey(model, scale, parts, weaponParams, hasShield, hasWings);
        UnitView view = null;
        LoadUnitView(model, scale, parts, weaponParams, hasShield, hasWings).MoveNext();
        view = _loadingResult;
        view.gameObject.SetActive(false);
        _loadingResult = null;
        if (hasShield)
            LoadShield(view);
        if (_cache.ContainsKey(key))
        {
            _cache[key].Push(view);
        }
        else
        {
            var stack = new Stack<UnitView>();
            stack.Push(view);
            _cache.Add(key, stack);
        }
    }

    internal void Cache(ModelUnit modelUnit)
    {
        var weaponParams = modelUnit.GetWeaponsArray();
        // Missing battle data is treated as no shield and no wings.
        Cache(modelUnit.Model, modelUnit.Scale, modelUnit.Parts, weaponParams, modelUnit._unitBattleData != null ? modelUnit._unitBattleData.IsHaveShield : false,
            modelUnit._unitBattleData != null ? modelUnit._unitBattleData.IsHasWings : false);
    }

    public void LoadShield(UnitView view)
    {
        // The shield is placed one unit in front of the view along its local z axis.
        view.Shield = Utils.MakeGameObj(ShieldPrefab, true);
        view.Shield.transform.parent = view.transform;
        view.Shield.transform.localPosition = new Vector3(0, 0, 1f);
        view.Shield.transform.localRotation = Quaternion.identity;
    }

    private void LoadWings(UnitView view)
    {
        // Wings come from a fixed resource. They are parented to a child named "wings" if one
        // exists, otherwise to the view root.
        view.Wings = Utils.MakeGameObj("Characters/Man2/Man_35/wings");
        var wings = Utils.FindChildByName(view.transform, "wings");
        view.Wings.transform.parent = wings == null ? view.transform : wings;
        view.Wings.transform.localPosition = Vector3.zero;
        view.Wings.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Reads timing from a pooled view with Peek, leaving the pool unchanged. It returns 0 when
    /// nothing is cached for the key, so the unit must be cached first. The result is
    /// MeleeAttackStandDamageTime from the first AnimationSet that either names a MeleeAttackStand
    /// or has a weapon type after whose attack the unit kills itself.
    /// </summary>
    public float GetMeleeAttackDelay(ModelUnit modelUnit)
    {
        var weaponParams = modelUnit.GetWeaponsArray();
        var key = CreateKey(modelUnit.Model, modelUnit.Scale, modelUnit.Parts, weaponParams, modelUnit._unitBattleData.IsHaveShield, modelUnit._unitBattleData.IsHasWings);
        if (_cache.ContainsKey(key))
        {
            var stack = _cache[key];
            if (stack.Count > 0)
            {
                var view = stack.Peek();
                var sets = view.GetComponentsInChildren<AnimationSet>(true);
                foreach (var animSet in sets)
                {
                    if (!string.IsNullOrEmpty(animSet.MeleeAttackStand) || modelUnit.IsKillSelfAfterAttackWithWeaponType(animSet.WeaponType) )
                    {
                        return animSet.MeleeAttackStandDamageTime;
                    }
                }
                return 0;
            }
            else return 0;
        }
        else return 0;
    }

    /// <summary>
    /// Returns SuperShotDelay from the first ContentFxs on a pooled view, since the loop returns on
    /// its first element. It returns 0 when there is no component or no pooled view.
    /// </summary>
    internal float GetSupershotDelay(ModelUnit modelUnit)
    {
        var weaponParams = modelUnit.GetWeaponsArray();
        var key = CreateKey(modelUnit.Model, modelUnit.Scale, modelUnit.Parts, weaponParams, modelUnit._unitBattleData.IsHaveShield, modelUnit._unitBattleData.IsHasWings);
        if (_cache.ContainsKey(key))
        {
            var stack = _cache[key];
            if (stack.Count > 0)
            {
                var view = stack.Peek();
                var sets = view.GetComponentsInChildren<ContentFxs>(true);
                foreach (var set in sets)
                {
                    return set.SuperShotDelay;
                }
                return 0;
            }
            else return 0;
        }
        else return 0;
    }

    /// <summary>
    /// Follows the same lookup as GetSupershotDelay but returns SuperShotAnimationLength, with 0
    /// for the same empty cases.
    /// </summary>
    internal float GetSupershotAnimationLength(ModelUnit modelUnit)
    {
        var weaponParams = modelUnit.GetWeaponsArray();
        var key = CreateKey(modelUnit.Model, modelUnit.Scale, modelUnit.Parts, weaponParams, modelUnit._unitBattleData.IsHaveShield, modelUnit._unitBattleData.IsHasWings);
        if (_cache.ContainsKey(key))
        {
            var stack = _cache[key];
            if (stack.Count > 0)
            {
                var view = stack.Peek();
                var sets = view.GetComponentsInChildren<ContentFxs>(true);
                foreach (var set in sets)
                {
                    return set.SuperShotAnimationLength;
                }
                return 0;
            }
            else return 0;
        }
        else return 0;
    }
}
