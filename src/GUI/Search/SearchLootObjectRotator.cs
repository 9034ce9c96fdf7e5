/*
 * Spins an object at RotateSpeed degrees per second. Unless SimpleRotation is set, Awake inserts a
 * new "_pivot" object between the object and its parent, and Update rotates that pivot. The
 * _isInit guard lets callers run Awake early without a later call repeating the setup.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class SearchLootObjectRotator : MonoBehaviour {
	public Vector3 RotateSpeed;

	private Transform _self;
	private Transform center;
	private GameObject pivot;

	public Transform pivotTrans;

	public bool SimpleRotation;

	private bool _isInit = false;

	public void Awake() {
		if (!_isInit) {
			_isInit = true;
			_self = transform;
			if (!SimpleRotation) {
				center = _self.FindChildByName("middle");
				pivot = new GameObject(gameObject.name + "_pivot");
				if (center == null) {
					center = pivot.transform;
				}
				pivotTrans = pivot.transform;
				pivotTrans.parent = _self.parent;
				pivotTrans.position = Vector3.zero;
				_self.parent = pivotTrans;
				// X and Z of the "middle" child are negated and Y kept, e.g. middle at (1, 2, 3)
				// places the object at (-1, 2, -3).
				_self.transform.localPosition = new Vector3(-center.localPosition.x, center.localPosition.y, -center.localPosition.z);
			} else {
				pivotTrans = _self;
			}
		}
	}

	void Update() {
		pivotTrans.Rotate(RotateSpeed * Time.deltaTime);
	}
}
