/*
 * Keeps a 3D weapon model lined up with a draggable entry in the factory menu. Init creates an
 * empty holder under the owner's item root. LoadUnit fills that holder with the weapon prefab
 * after a delay. Each frame, Update maps the entry's position from the UI camera into the 3D scene
 * camera so the model follows the entry. AdjustSize scales the model to the panel height. Init
 * must run first, because every other method uses the holder and collider it sets up.
 */
using System.Collections;
using System.Collections.Generic;
using ServerData;
using UnityEngine;

public class BuildingFactoryItem : MonoBehaviour
{
	public Assets.Plugins.GameModel.ModelWarehouse.UniqueItem Model { get; private set; }
    public BuildingFactoryController Owner { get; private set; }

    private const float cUnitHeight = 0.4f;
    private const float cUnitSpace = 0.0f;

    private Transform _unit;
    private ProfileDraggableContents _contents;
    /// <summary>
    /// Base orientation for the holder: a -90 degree turn about X combined with a 180 degree turn
    /// about Z; SetRotate puts any extra rotation in front of it.
    /// </summary>
    private readonly Quaternion cRot = Quaternion.AngleAxis(-90.0f, new Vector3(1, 0, 0)) * Quaternion.AngleAxis(180.0f, new Vector3(0, 0, 1));

    private BoxCollider _box;
	public Transform Loader;

	public void Init(BuildingFactoryController owner)
    {
        Owner = owner;
        _contents = GetComponent<ProfileDraggableContents>();
        _contents.SetHorPanel(Owner.HorPanel);

        _box = GetComponent<BoxCollider>();

        _unit = Utils.MakeGameObj("Characters/FactoryItemPrefab", Owner.ItemsRoot).transform;
        _unit.transform.localRotation = cRot;
    }

    void Update()
    {
        if (_unit)
        {
			Vector3 min = new Vector3(0,-0,0) ;
            // Takes the collider's local origin into world space, then swaps in this entry's own x
            // so only the vertical placement comes from the box.
            min = _box.transform.localToWorldMatrix.MultiplyPoint(min);
            min.x = transform.position.x;
            min = GUIController.I.UICamera.WorldToScreenPoint(min);
            // Converts UI world to screen to scene world, then flattens z to 0 so the model sits
            // on the scene plane.
            min = WorldController.I.Scene3dCamera.ScreenToWorldPoint(min);
            min.z = 0;
            _unit.transform.position = min;

        }
    }

    public void AdjustSize(Vector2 size, float panelHeight)
    {
        var sz = _box.size;
        sz.x = size.x;
        sz.y = panelHeight;
        _box.size = sz;

        // Example: panel 200 and ScreenHeight2D 800 give a ratio of 0.25, so the scale is 0.25 /
        // 0.4 = 0.625.
        var scaleRatio = panelHeight / UICamera.ScreenHeight2D;
        _unit.transform.localScale = Vector3.one * (scaleRatio / cUnitHeight);
    }

	IEnumerator DoLoadUnit (int index) {
		Loader.gameObject.SetActive(true);
		// Staggers loads by list position: index 0 waits 0.1 s and index 4 waits 0.5 s.
		yield return new WaitForSeconds (0.1f*(index+1));
		for(int i = 0; i < _unit.transform.childCount;i++) {
            var t = _unit.GetChild(i);
            if (t)
            {
                Destroy(t.gameObject);
            }
		}
        WeaponParams wpn = new WeaponParams(Model.Item);
		var inst = Utils.MakeGameObj(wpn.Prefab, _unit);
		inst.AddComponent<UnitLightProbesExtender>();
		
		if (inst)
        {
			inst.SetLayerRecursively(LayerMask.NameToLayer("Unit"));
            var realMesh = inst.GetComponentInChildren<MeshFilter>();
            if (realMesh && realMesh.mesh)
            {
                var bounds = realMesh.mesh.bounds;
                // Moves the mesh so its bounds centre sits at the holder origin, since -max +
                // size/2 equals -center.
                inst.transform.localPosition = -bounds.max + bounds.size/2;
            }

			string incubatorShader = "Evo/CharacterDefault";
			foreach (var rendErer in inst.GetComponentsInChildren<MeshRenderer>())
			{
				foreach (var mat in rendErer.materials)
				{
					mat.shader = Shader.Find (incubatorShader);
				}
			}
			
			CommandsStreams.Main.OnNext(new Assets.Plugins.Evolution.Protocols.GUICommands.GUIUnitLoaded(inst));
		}
		Loader.gameObject.SetActive(false);
	}

    public void LoadUnit(Assets.Plugins.GameModel.ModelWarehouse.UniqueItem model, int index)
    {
		Model = model;
		// Stops any earlier load so a slower coroutine can't swap in a previous model after this
		// one.
		StopAllCoroutines();
		StartCoroutine(DoLoadUnit( index));
    } 

	public void SetEnabled(bool value)
	{
		_unit.gameObject.SetActive(value);
		gameObject.SetActive(value);
	}

	public void SetRotate(Quaternion rot)
	{
		_unit.transform.localRotation = rot *cRot;
	}

    public override string ToString()
    {
        return Model.ToString();
    }
}
