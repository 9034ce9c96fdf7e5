/*
 * Adds a one-unit trigger sphere on start and passes each trigger entry, along with this bonus, to
 * the runner controller.
 */
using UnityEngine;

public class RunnerBonus : MonoBehaviour {
	#region Methods

	private void Start() {
		var collider = gameObject.AddComponent<SphereCollider>();
		collider.radius = 1.0f;
		collider.isTrigger = true;
	}

	private void OnTriggerEnter(Collider other) {
		RunnerController.I.OnBonusTriggerEnter(this, other);
	}

	#endregion
}
