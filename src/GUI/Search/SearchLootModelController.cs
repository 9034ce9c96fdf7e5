/*
 * Builds a spinning 3D preview of a loot item for the search screen. Init picks an asset path from
 * the item's "Model" skill and its type, instantiates the model and attaches a
 * SearchLootObjectRotator. It then nests the model under the "ModelPart" child of a separately
 * loaded glow-effect object and applies per-type scale and offsets for weapons, helms and armor.
 * Finally it hands the finished model to the glow controller. OnDestroy removes both objects this
 * component created.
 */
using System;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SearchLootModelController : MonoBehaviour {

	private GameObject _model;
	private GameObject _effectRender;

	public void Init(Item Item) {
		_model = null;
		// The "Model" skill value names the asset folder; an item without that skill throws at the
		// end of this if instead of showing nothing.
		var nameSkill = Item.Skills.Find(x => x.SkillCode == "Model");
		if (nameSkill != null) {
			var name = string.Empty;
			switch (Item.Type) {
				case Item.TypeE.Armor:
					name = "Characters/Man2/" + nameSkill.Value + "/body";
					break;
				case Item.TypeE.Helm:
					name = "Characters/Man2/" + nameSkill.Value + "/head";
					break;
				case Item.TypeE.Weapon:
					var modelPath = string.Empty;
					// The weapon folder is chosen by name prefix, e.g. value "Pistol01" gives
					// "Weapons/Pistols/Pistol01/Pistol01". A value matching no prefix leaves
					// modelPath empty, so the path is just "value/value".
					if (nameSkill.Value.StartsWith("Pistol")) modelPath = "Weapons/Pistols/";
					else if (nameSkill.Value.StartsWith("Machinegun")) modelPath = "Weapons/Machineguns/";
					else if (nameSkill.Value.StartsWith("Shotgun")) modelPath = "Weapons/Shotgun/";
					else if (nameSkill.Value.StartsWith("Heavygun")) modelPath = "Weapons/Heavyguns/";
					name = modelPath + nameSkill.Value + "/" + nameSkill.Value;
					break;
				default:
					throw new Exception("Unsupported model type " + Item.Type);
			}
			var go = Utils.LoadResource(name) as GameObject;
			// A missing asset only logs a warning and leaves _model null, so Init returns before
			// any rotator or effect object is created.
			if (go == null) {
				Debug.LogWarning("Can't load model: " + name + " >>>\n" + Item);
				_model = null;
				return;
			}
			_model = go.MakeGameObj();
		} else throw new Exception("Can't found model info for " + Item.Type);
		_model.name = "_loot_item";
		var rotator = _model.AddComponent("SearchLootObjectRotator") as SearchLootObjectRotator;
		rotator.RotateSpeed = new Vector3(0, 30, 0);
		// Awake is called directly so the rotator builds pivotTrans now; the helm and armor
		// branches below write to pivotTrans during this same Init.
		rotator.Awake();
		_effectRender = (Utils.LoadResource("GUI/Search/ObjectGlowEffectRender") as GameObject).MakeGameObj();
		// After the rotator's setup the model usually sits under its pivot; in that case the
		// pivot, not the model, is moved under ModelPart so the spin still applies.
		if (_model.transform.parent != null) {
			_model.transform.parent.parent = _effectRender.transform.FindChildByName("ModelPart").transform;
			_model.transform.localPosition = Vector3.zero;
		} else {
			_model.transform.parent = _effectRender.transform.FindChildByName("ModelPart").transform;
			_model.transform.localPosition = Vector3.zero;
		}
		if (Item.Type == Item.TypeE.Weapon) {
			// Weapons get a quarter turn (π/2 radians) about the local left axis.
			_model.transform.RotateAroundLocal(Vector3.left, (float)(Math.PI / 2));
			_model.transform.localScale = Vector3.one;
		} else {
			// Helm and armor models are looked up for a "bones" child whose transform is reset
			// below.
			var bones = _model.transform.FindChild("bones");
			if (Item.Type == Item.TypeE.Helm) {
				_model.transform.localScale = new Vector3(1, 1, 1);
				rotator.pivotTrans.localScale = new Vector3(2, 2, 2);
				bones.localRotation = Quaternion.Euler(0, 0, 0);
				bones.localPosition = new Vector3(0, -1.7f, 0);
			}
			if (Item.Type == Item.TypeE.Armor) {
				rotator.pivotTrans.localScale = Vector3.one;
				rotator.pivotTrans.localPosition = new Vector3(0, -0.5f, 0);
				bones.localRotation = Quaternion.Euler(0, 0, 0);
				bones.localPosition = new Vector3(0, 0f, 0);
				bones.localScale = Vector3.one;
				_model.transform.localScale = Vector3.one * 0.5f;
				_model.transform.localRotation = Quaternion.Euler(0, 0, 0);
			}
		}
		_effectRender.transform.FindChildByName("ModelPart").transform.localPosition = new Vector3(0.4f, 0, 0);
		_effectRender.GetComponent<ObjectGlowEffectRenderController>().SetEffectsMesh(_model, Item);
		_effectRender.transform.localPosition = Vector3.zero;
	}

	private void OnDestroy() {
		Object.Destroy(_effectRender);
		Object.Destroy(_model);
	}

}
