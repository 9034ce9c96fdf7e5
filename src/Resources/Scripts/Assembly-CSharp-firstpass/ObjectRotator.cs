/// <summary>
/// Spins its transform each frame by angles per second of real time, dividing out Time.timeScale;
/// when the scale is zero it does not turn.
/// </summary>
public class ObjectRotator : UnityEngine.MonoBehaviour {
    public UnityEngine.Vector3 angles;

    private UnityEngine.Transform _self;

    private void Start() {
        _self = base.transform;
    }

    private void Update() {
        if (_self != null) {
            _self.Rotate(angles * UnityEngine.Time.deltaTime / (UnityEngine.Time.timeScale != 0 ? UnityEngine.Time.timeScale : 1));
        }
    }
}
