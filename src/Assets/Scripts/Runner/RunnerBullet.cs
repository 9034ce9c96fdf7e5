/*
 * Flies from StartPoint to TargetPoint over Duration seconds, recoloured each frame, then asks the
 * runner controller for damage once elapsed time exceeds Duration.
 */
using UnityEngine;

public class RunnerBullet : MonoBehaviour {
	private Renderer[] _renderers;
	#region Fields

	public Transform StartPoint;
	public Transform TargetPoint;
	public Color Color;
	public float Duration;
	public float Timer;
	public int HitTransformIndex;

	#endregion

	#region Methods

	public void Start () {
		_renderers = GetComponentsInChildren<Renderer>(true);
	}
	
	private void Update() {
		foreach (var renderer in _renderers) {
			var materials = renderer.materials;
			foreach (var material in materials) {
				material.color = Color;
			}
			renderer.materials = materials;
		}

		transform.LookAt(TargetPoint);
		// Duration 0.5 and Timer 0.25 give 0.5, the midpoint; Vector3.Lerp clamps values above
		// one, so the bullet then sits on the target.
		var perc = Timer / Duration;
		transform.position = Vector3.Lerp(StartPoint.position, TargetPoint.position, perc);
		Timer += Time.deltaTime;

		if (perc > 1f) {
			RunnerController.I.Damage(this);
		}
    }
    #endregion
}
