/*
 * Keeps a 3D helicopter model lined up with a UI slot in the docks panel. Init wires the slot to
 * its owner and creates a separate unit holder under the owner's UnitsRoot, tilted 30 degrees
 * about X. Each frame, Update maps the box collider's origin from UI space into the 3D scene
 * camera's space. AdjustSize and SetRotate change the holder's scale and tilt. LoadUnit swaps the
 * holder's model after a delay that grows with the slot index. Init must run before every other
 * public method, since they all use the holder or the box.
 */
using Evolution.GameModel;
using UnityEngine;

/// <summary>
/// Описывает вертолет на площадке в доках.
/// </summary>
public class BuildingAirportItem : MonoBehaviour
{
    /// <summary>
    /// Base tilt. SetRotate multiplies onto it rather than replacing it.
    /// </summary>
    private readonly Quaternion cRot = Quaternion.AngleAxis(30f, new Vector3(1, 0, 0));
    private const float cUnitHeight = 0.8f;
    private const float cUnitSpace = 0f;

    private Transform _unit = null;
    private ProfileDraggableContents _contents;
    private BoxCollider _box;
    public Transform Loader;

    internal Evolution.GameModel.ModelBuildingAirport.Helicopter Model { get; private set; }
    public BuildingAirportController2 Owner { get; private set; }

    public void Init(BuildingAirportController2 owner)
    {
        Owner = owner;
        _contents = GetComponent<ProfileDraggableContents>();
        _contents.SetHorPanel(Owner.HorPanel);

        _box = GetComponent<BoxCollider>();
        _unit = Utils.MakeGameObj("Characters/FactoryItemPrefab", Owner.UnitsRoot, string.Empty).transform;
        _unit.transform.localRotation = cRot;
    }

	private void Update ()
	{
        if (_unit)
	    {
            // Goes through screen space because the UI and the 3D scene use different cameras. The
            // horizontal position comes from this item, the vertical from the box. Depth is
            // flattened to zero at the end.
            var pos = new Vector3(0, -cUnitSpace, 0);
            pos = _box.transform.localToWorldMatrix.MultiplyPoint(pos);
            pos.x = transform.position.x;

            pos = GUIController.I.UICamera.WorldToScreenPoint(pos);

            pos = WorldController.I.Scene3dCamera.ScreenToWorldPoint(pos);

            pos.z = 0;
            _unit.transform.position = pos;
        }
    }

    public void AdjustSize(Vector2 size, float panelHeight)
    {
        var b = new Vector3(_box.size.x, _box.size.y, _box.size.z);
        b.x = size.x;
        b.y = panelHeight;
        _box.size = b;
        // For example, with panelHeight 200 and ScreenHeight2D 1000, unitScale is 0.2, so the
        // holder's scale is 0.2 / 0.8 = 0.25.
        var unitScale = panelHeight / UICamera.ScreenHeight2D;
        _unit.transform.localScale = Vector3.one * (unitScale / cUnitHeight);
    }

    private System.Collections.IEnumerator DoLoadUnit(int index)
    {
        Loader.gameObject.SetActive(true);

        // Staggers loads by slot: index 0 waits 0.1 s and index 2 waits 0.3 s.
        yield return new WaitForSeconds(0.1f * (index + 1));
        // Unity defers Destroy to the end of the frame, so childCount stays stable during this
        // loop.
        for (var i = 0; i < _unit.transform.childCount; i++)
            Destroy(_unit.GetChild(i).gameObject);

        var inst = Utils.MakeGameObj(Model.Data.Model, _unit);
        if (inst)
        {
            inst.SetLayerRecursively(LayerMask.NameToLayer("Unit"));
            var mesh = inst.GetComponentInChildren<MeshFilter>();
            if (mesh)
            {                
                var box = mesh.mesh.bounds;
                // max minus half the size is the bounds centre, so this places the mesh's local
                // bounds centre on the holder's origin.
                inst.transform.localPosition = -box.max + box.size/2;
            }
        }
        Loader.gameObject.SetActive(false);
    }

    internal void LoadUnit(Evolution.GameModel.ModelBuildingAirport.Helicopter model, int index)
    {
        Model = model;
        // Cancels a pending load so that only the latest model gets instantiated.
        StopAllCoroutines();
        StartCoroutine(DoLoadUnit(index));
    }

    public void SetEnabled(bool value)
    {
        // The holder sits under Owner.UnitsRoot, not under this object, so it must be toggled on
        // its own.
        _unit.gameObject.SetActive(value);
        gameObject.SetActive(value);
    }

    public void SetRotate(Quaternion rot)
    {
        _unit.transform.localRotation = rot * cRot;
    }
}
